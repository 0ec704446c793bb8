/*
 * xUnit tests that drive the trial check through Player.Main, with console input and output
 * redirected, then inspect the printed screen and the keys left in PlayerPrefs.txt. Most tests
 * first start a fresh trial with clearFirstInitialTime=true and a limitYear one year ahead. They
 * then rewrite stored keys or arguments to force each lock case.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// One class: the tests share PlayerPrefs.txt and the console, so they must not run in parallel.
public class CheckUseTimeTests
{
	private const string playsOn="CheckUseTime destroyed: the game plays on";
	private const string locked="软件已过期,H.S";
	/// <summary>
	/// A limit year after the current one keeps the limit date ahead of today whatever day the
	/// tests run; the second test omits it and gets the lock with an expiry in 2014.
	/// </summary>
	private static readonly string nextYear="limitYear="+(DateTime.Now.Year+1);

	/// <summary>
	/// Feeds typedLines as console input and captures all printed text; stdout is restored even if
	/// Main throws, but stdin stays on the reader. With empty input ReadLine returns null at once,
	/// so Main returns after one repaint unless Awake already destroyed the object.
	/// </summary>
	private static string Play(string typedLines,params string[] args)
	{
		TextWriter stdout=Console.Out;
		StringWriter screen=new StringWriter();
		Console.SetIn(new StringReader(typedLines));
		Console.SetOut(screen);
		try
		{
			Player.Main(args);
		}
		finally
		{
			Console.SetOut(stdout);
		}
		return screen.ToString();
	}

	/// <summary>
	/// Builds Year:Month:Day without zero padding, so month 3, day 5 ends in :3:5, the form the
	/// tests compare with the stored date keys.
	/// </summary>
	private static string DateKey(DateTime date)
	{
		return date.Year+":"+date.Month+":"+date.Day;
	}

	[Fact]
	public void WithinTheTrialTheGamePlaysOn()
	{
		Assert.Contains(playsOn,Play("","clearFirstInitialTime=true",nextYear));
		Assert.NotEqual("",PlayerPrefs.GetString("SyroTec"));
		Assert.Equal(DateKey(DateTime.Now),PlayerPrefs.GetString("initialOpenTime"));
		Assert.Equal(DateKey(DateTime.Now),PlayerPrefs.GetString("nearestOpenDate"));

		Assert.Contains(playsOn,Play("",nextYear));

		// With dontDestroy the object survives Awake, so the plays-on line must be absent, and
		// debugInfo prints today as the last open date.
		string screen=Play("",nextYear,"dontDestroy=true","debugInfo=true");
		Assert.DoesNotContain(playsOn,screen);
		Assert.Contains("CheckUseTime最近开启的时间为"+DateKey(DateTime.Now),screen);
	}

	[Fact]
	public void TheLockRefusesInvalidAndExpiredCodes()
	{
		Assert.Contains(locked,Play("","clearFirstInitialTime=true"));
		string storedCode=PlayerPrefs.GetString("SyroTec");

		// Three input lines: empty, QWERTY, then the stored code; each gets one repaint and one
		// submit, and the run ends when input runs out.
		string screen=Play("\nQWERTY\n"+storedCode+"\n");
		Assert.Contains(locked+"\n[]\n<确定>\n   无效的试用码，请重新输入(不含空格)！",screen);
		Assert.Contains("QWERTY   无效的试用码，请重新输入(不含空格)！",screen);
		Assert.Contains(storedCode+"试用码已过期,过期时间为2014年1月1日\n["+storedCode+"]\n<确定>",screen);
		Assert.DoesNotContain(playsOn,screen);
	}

	[Fact]
	public void TheTrialLocksWhenItsDatesAreOff()
	{
		Play("","clearFirstInitialTime=true",nextYear);
		// Moving the first open date back 61 days passes the 60-day limit named in the debug
		// message.
		PlayerPrefs.SetString("initialOpenTime",DateKey(DateTime.Now.AddDays(-61)));
		string screen=Play("",nextYear,"debugInfo=true");
		Assert.Contains(locked,screen);
		Assert.Contains("软件已使用超过60天",screen);

		Play("","clearFirstInitialTime=true",nextYear);
		PlayerPrefs.SetString("SyroTec","QWERTY");
		Assert.Contains(locked,Play("",nextYear));

		Play("","clearFirstInitialTime=true",nextYear);
		// A last open date one day ahead of today also locks.
		PlayerPrefs.SetString("nearestOpenDate",DateKey(DateTime.Now.AddDays(1)));
		Assert.Contains(locked,Play("",nextYear));

		screen=Play("","clearFirstInitialTime=true",nextYear,"limitMonth=13","debugInfo=true");
		Assert.Contains(locked,screen);
		Assert.Contains("CheckUseTime 限制日期设置错误",screen);
	}

	[Fact]
	public void ClearFirstInitialTimeStartsTheTrialAgain()
	{
		Play("","clearFirstInitialTime=true",nextYear);
		// A run with clearFirstInitialTime must overwrite an old start date, play on and store
		// today again.
		PlayerPrefs.SetString("initialOpenTime","2020:1:1");
		Assert.Contains(playsOn,Play("","clearFirstInitialTime=true",nextYear));
		Assert.Equal(DateKey(DateTime.Now),PlayerPrefs.GetString("initialOpenTime"));
	}

	[Fact]
	public void AnotherPinCodeGivesAnotherCode()
	{
		Play("","clearFirstInitialTime=true",nextYear);
		string code=PlayerPrefs.GetString("SyroTec");
		Play("","clearFirstInitialTime=true",nextYear,"pinCode=XYZ");
		Assert.NotEqual(code,PlayerPrefs.GetString("SyroTec"));
		Assert.Contains(playsOn,Play("",nextYear,"pinCode=XYZ"));
	}
}
