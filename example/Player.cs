// Plays the part of Unity's player for CheckUseTime: creates its GameObject, sets the fields that the
// Inspector would from field=value arguments, sends Awake, then OnGUI until the object is destroyed:
// one repaint, then one OnGUI with the line typed into the text field and the button pressed.
using System;
using System.Reflection;
using UnityEngine;

public class Player
{
	public static void Main(string[] args)
	{
		CheckUseTime checkUseTime=new GameObject("CheckUseTime").AddComponent<CheckUseTime>();
		foreach (string arg in args)
		{
			// Split at the first '=' only, so a value may itself hold '='.
			string[] fieldValue=arg.Split('=',2);
			FieldInfo field=typeof(CheckUseTime).GetField(fieldValue[0]);
			field.SetValue(checkUseTime,Convert.ChangeType(fieldValue[1],field.FieldType));
		}
		SendMessage(checkUseTime,"Awake");
		// Ends when CheckUseTime destroys its GameObject, which then converts to false.
		while (checkUseTime.gameObject)
		{
			GUI.typedLine=null;
			SendMessage(checkUseTime,"OnGUI");
			GUI.typedLine=Console.ReadLine();
			// At end of input Main returns without the closing line, so the game never plays on.
			if (GUI.typedLine==null)
			{
				return;
			}
			SendMessage(checkUseTime,"OnGUI");
		}
		Console.WriteLine("CheckUseTime destroyed: the game plays on");
	}

	private static void SendMessage(CheckUseTime checkUseTime,string methodName)
	{
		typeof(CheckUseTime).GetMethod(methodName,BindingFlags.Instance|BindingFlags.NonPublic).Invoke(checkUseTime,null);
	}
}
