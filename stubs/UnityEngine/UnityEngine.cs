// Stand-in for Unity's engine (UnityEngine), which runs only inside Unity: just the members that
// CheckUseTime.cs and example/Player.cs call. No renderer: textures and positions are only kept,
// and GUI draws on the console. PlayerPrefs are kept in PlayerPrefs.txt in the working folder.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		private bool destroyed;

		public static void Destroy(Object obj)
		{
			// The object counts as destroyed at once, so the bool test in the player loop fails on
			// its next check; Unity defers the destruction until after the current frame's update.
			obj.destroyed=true;
		}

		public static void DontDestroyOnLoad(Object target)
		{
		}

		public static implicit operator bool(Object exists)
		{
			return exists!=null&&!exists.destroyed;
		}
	}

	public class GameObject : Object
	{
		public GameObject(string name)
		{
			this.name=name;
		}

		public T AddComponent<T>() where T : MonoBehaviour, new()
		{
			T component=new T();
			component.name=name;
			component.gameObject=this;
			return component;
		}
	}

	public class MonoBehaviour : Object
	{
		public GameObject gameObject;
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.Error.WriteLine(message);
		}
	}

	public static class PlayerPrefs
	{
		private const string fileName="PlayerPrefs.txt";

		private static Dictionary<string,string> Load()
		{
			Dictionary<string,string> prefs=new Dictionary<string,string>();
			if (File.Exists(fileName))
			{
				foreach (string line in File.ReadAllLines(fileName))
				{
					int index=line.IndexOf('=');
					prefs[line.Substring(0,index)]=line.Substring(index+1);
				}
			}
			return prefs;
		}

		private static void Save(Dictionary<string,string> prefs)
		{
			List<string> lines=new List<string>();
			foreach (KeyValuePair<string,string> pref in prefs)
			{
				lines.Add(pref.Key+"="+pref.Value);
			}
			File.WriteAllLines(fileName,lines);
		}

		public static string GetString(string key)
		{
			string value;
			return Load().TryGetValue(key,out value)?value:"";
		}

		public static void SetString(string key,string value)
		{
			Dictionary<string,string> prefs=Load();
			prefs[key]=value;
			Save(prefs);
		}

		public static void DeleteKey(string key)
		{
			Dictionary<string,string> prefs=Load();
			prefs.Remove(key);
			Save(prefs);
		}
	}

	public enum TextureFormat
	{
		ARGB32
	}

	public enum ScaleMode
	{
		StretchToFill
	}

	public struct Color
	{
		public float r,g,b,a;

		public Color(float r,float g,float b,float a)
		{
			this.r=r;
			this.g=g;
			this.b=b;
			this.a=a;
		}
	}

	public struct Rect
	{
		public float x,y,width,height;

		public Rect(float x,float y,float width,float height)
		{
			this.x=x;
			this.y=y;
			this.width=width;
			this.height=height;
		}
	}

	public class Texture : Object
	{
	}

	public class Texture2D : Texture
	{
		private int width;
		private Color[] pixels;

		public Texture2D(int width,int height,TextureFormat format,bool mipChain)
		{
			this.width=width;
			pixels=new Color[width*height];
		}

		public void SetPixel(int x,int y,Color color)
		{
			pixels[y*width+x]=color;
		}

		public void Apply()
		{
		}
	}

	public static class Screen
	{
		/// <summary>
		/// These are fixed values, unlike Unity, where Screen reports the size of the current
		/// window or display.
		/// </summary>
		public static int width=1024;
		public static int height=768;
	}

	public class GUIContent
	{
		public string text;

		public GUIContent(string text)
		{
			this.text=text;
		}
	}

	public static class GUI
	{
		public static int depth;
		// The line that the user typed, for one OnGUI call; null in a repaint, which prints.
		public static string typedLine;

		public static void DrawTexture(Rect position,Texture image,ScaleMode scaleMode)
		{
		}

		public static void Label(Rect position,string text)
		{
			if (typedLine==null)
			{
				Console.WriteLine(text);
			}
		}

		public static void Label(Rect position,GUIContent content)
		{
			Label(position,content.text);
		}

		public static string TextField(Rect position,string text)
		{
			if (typedLine==null)
			{
				Console.WriteLine("["+text+"]");
				return text;
			}
			return typedLine;
		}

		public static bool Button(Rect position,GUIContent content)
		{
			if (typedLine==null)
			{
				Console.WriteLine("<"+content.text+">");
			}
			// A press is reported on every non-repaint call, whatever line was typed, unlike
			// Unity, which returns true only when the button is clicked.
			return typedLine!=null;
		}
	}
}
