/*
 * Derives an eight-digit salt from pinCode, checks the configured limit date, and stores or
 * validates an encoded date key in PlayerPrefs under "SyroTec". It then records first-open and
 * latest-open days as "year:month:day" strings. The app counts as expired if the limit date has
 * passed, if the clock is earlier than the stored latest-open day, or if more than valiadDays have
 * passed since first open. When not expired the object is destroyed unless dontDestroy is set;
 * otherwise it persists and OnGUI draws a blocking overlay where a new key can be entered, which
 * re-runs Awake when accepted.
 */
using UnityEngine;

public class CheckUseTime : MonoBehaviour {
	
	public bool debugInfo = false;

	private string InfoString;
	public string pinCode = "AAAAAAAA";
	public char[] addCodeChar;

	public int limitYear =2014;
	public int limitMonth =1;
	public int limitDay =1;
	
	private System.DateTime limitDate;
	private System.DateTime initialOpenDate;
	private System.DateTime nearestOpenDate;

	private bool vailidLimitDate = false;
	private bool vailidKeyValue = false;
	private bool outOfDate;

	public bool clearFirstInitialTime =false;
	public bool dontDestroy =false;

	public int valiadDays =60;

	public string dateKeyValue;

	private string regDateKeyValue;
	private string newDateKeyValue;
	private Texture2D bg;
	private string warning;

	void Awake()
	{
		outOfDate=true;
		newDateKeyValue="";
		warning="软件已过期,H.S";
		bg=new Texture2D(1,1,TextureFormat.ARGB32,false);
		bg.SetPixel(0,0,new Color (0.0f,0.0f,0.0f,0.95f));
		bg.Apply();

		if (pinCode!=null)
		{
			// Each pin character becomes a digit character through its code modulo 10, e.g. 'A'
			// (65) gives 5, stored as '5' (53); a shorter pin is padded with '0', so the salt
			// always has eight entries.
			char[]pinCodeChar=pinCode.ToCharArray ();
			addCodeChar=new char[8];
			for (int i=0;i<addCodeChar.Length;i++)
			{
				if (i<pinCodeChar.Length)
				{
					int	varInt1=(int)pinCodeChar[i];
					int	varInt2=varInt1%10+48;
					addCodeChar[i]=(char)varInt2;
				}
				else
				{
					addCodeChar[i]=(char)48;
				}
				Debug.Log((int)addCodeChar[i]);
			}
		}
		else
		{
			addCodeChar=new char[8]{'0','0','0','0','0','0','0','0'};
		}

		for (int i=0;i<addCodeChar.Length;i++)
		{
			Debug.Log (addCodeChar[i]);
		}


		// Deleting these keys makes the next check treat the run as a first run, restarting the
		// first-open day.
		if (clearFirstInitialTime)
		{
			PlayerPrefs.DeleteKey("SyroTec");
			PlayerPrefs.DeleteKey("initialOpenTime");
			PlayerPrefs.DeleteKey("nearestOpenDate");
		}
		if (CheckDateVailid(limitYear,limitMonth,limitDay ))
		{
			// Called here for its side effect of filling dateKeyValue; the returned key is
			// discarded.
			EncodeValueKEY (limitYear,limitMonth,limitDay);
			limitDate=new System.DateTime(limitYear,limitMonth,limitDay);
			vailidLimitDate=true;
		}
		else
		{
			InfoString=InfoString+this.name+" 限制日期设置错误，请重新设置！\n";
			vailidLimitDate=false;
		}
		// An empty stored key means a first run, so the inspector date is encoded and saved.
		// Otherwise CheckKeyValueVailid decodes the stored key and overwrites limitDate with the
		// date inside it, so a stored key takes precedence over the inspector fields.
		if (PlayerPrefs.GetString("SyroTec")=="")
		{
			if (vailidLimitDate)
			{
				PlayerPrefs.SetString("SyroTec",EncodeValueKEY (limitDate.Year,limitDate.Month,limitDate.Day));
				InfoString=InfoString+this.name+"已有合法Key  "+PlayerPrefs.GetString("SyroTec")+"  \n";
				InfoString=InfoString+this.name+"有效期为:"+limitDate.Year+"年"+limitDate.Month+"月"+limitDate.Day+"日\n";
				vailidKeyValue=true;
			}
		}
		else
		{
			if(CheckKeyValueVailid(PlayerPrefs.GetString("SyroTec")))
			{
				InfoString=InfoString+this.name+"已有合法Key  "+PlayerPrefs.GetString("SyroTec")+"  \n";
				InfoString=InfoString+this.name+"有效期为:"+limitDate.Year+"年"+limitDate.Month+"月"+limitDate.Day+"日\n";
				vailidKeyValue=true;
			}
			else
			{
				vailidKeyValue=false;
			}
		}
		if (vailidLimitDate&&vailidKeyValue)
		{
			// On first valid run both stored days are set to today, so GetTimeKey below always
			// finds a parsable value.
			if (PlayerPrefs.GetString("initialOpenTime")=="")
			{
				initialOpenDate=System.DateTime.Now;
				nearestOpenDate=System.DateTime.Now;
				SetTimeKey("initialOpenTime",initialOpenDate.Year,initialOpenDate.Month,initialOpenDate.Day);
				SetTimeKey("nearestOpenDate",nearestOpenDate.Year,nearestOpenDate.Month,nearestOpenDate.Day);
			}
			InfoString=InfoString+this.name+"第一次使用时间为"+PlayerPrefs.GetString("initialOpenTime")+"\n";
			initialOpenDate=GetTimeKey("initialOpenTime");
			nearestOpenDate=GetTimeKey("nearestOpenDate");

			// Stored dates are midnight while Now includes the time of day. For example, with
			// limit 2014-1-1 and Now 2014-1-1 10:00, limitDate >= Now is false, so the limit day
			// itself already counts as expired. Now >= nearestOpenDate rejects a clock set earlier
			// than the last recorded open day.
			if (limitDate>=System.DateTime.Now&&System.DateTime.Now>=nearestOpenDate&&initialOpenDate.AddDays(valiadDays)>=System.DateTime.Now)
			{
				outOfDate=false;
				nearestOpenDate=System.DateTime.Now;
				SetTimeKey("nearestOpenDate",nearestOpenDate.Year,nearestOpenDate.Month,nearestOpenDate.Day);
				InfoString=InfoString+this.name+"最近开启的时间为"+PlayerPrefs.GetString("nearestOpenDate")+"\n";
			}
			else
			{
				outOfDate=true;
				// Even when expired, the latest-open day only moves forward, never back to an
				// earlier clock value; the two branches differ only in the message explaining the
				// cause.
				if (initialOpenDate.AddDays(valiadDays)>=System.DateTime.Now)
				{
					if (System.DateTime.Now>=nearestOpenDate)
					{
						nearestOpenDate=System.DateTime.Now;
						SetTimeKey("nearestOpenDate",nearestOpenDate.Year,nearestOpenDate.Month,nearestOpenDate.Day);
					}
					InfoString=InfoString+this.name+"最近开启的时间为"+PlayerPrefs.GetString("nearestOpenDate")+"\n";
					InfoString=InfoString+this.name+"当前时间为"+System.DateTime.Now+"\n";
					InfoString=InfoString+this.name+"软件已过期，有效期为:"+limitDate.Year+"年"+limitDate.Month+"月"+limitDate.Day+"日\n";
				}
				else
				{
					if (System.DateTime.Now>=nearestOpenDate)
					{
						nearestOpenDate=System.DateTime.Now;
						SetTimeKey("nearestOpenDate",nearestOpenDate.Year,nearestOpenDate.Month,nearestOpenDate.Day);
					}
					InfoString=InfoString+this.name+"最近开启的时间为"+PlayerPrefs.GetString("nearestOpenDate")+"\n";
					InfoString=InfoString+this.name+"当前时间为"+System.DateTime.Now+"\n";
					InfoString=InfoString+this.name+"软件已使用超过"+valiadDays+"天\n";
				}
			}
		}
		
		// outOfDate was set true at the start of Awake and only cleared on full success, so an
		// invalid limit date or key also leaves the overlay up.
		if (outOfDate==false)
		{
			if (!dontDestroy)
			{
				Destroy(gameObject);
			}
		}
		else
		{
			DontDestroyOnLoad(gameObject);
		}
	}
	 

	private void OnGUI()
	{
		// A very low depth draws this overlay in front of other OnGUI content.
		GUI.depth=-1000;
		if (outOfDate)
		{
			GUI.DrawTexture(new Rect(0,0,Screen.width+2,Screen.height+2),bg,ScaleMode.StretchToFill);
			GUI.Label(new Rect(0.5f*Screen.width-150+3,0.55f*Screen.height-30, 300,30),new GUIContent(warning));
			newDateKeyValue=GUI.TextField(new Rect(0.5f*Screen.width-150,0.55f*Screen.height, 300, 25),newDateKeyValue);

			if (GUI.Button(new Rect(0.5f*Screen.width-150+180,0.55f*Screen.height+35,120,25), new GUIContent("确定")))
			{
				if (CheckKeyValueVailid(newDateKeyValue))
				{
					if (limitDate<System.DateTime.Now)
					{
						warning=newDateKeyValue+"试用码已过期,过期时间为"+limitDate.Year+"年"+limitDate.Month+"月"+limitDate.Day+"日";
					}
					else
					{
						warning=newDateKeyValue+"有效期到"+limitDate.Year+"年"+limitDate.Month+"月"+limitDate.Day+"日";
						
						// A key different from the stored one clears both open days, so it starts
						// a fresh valiadDays period when Awake runs again; limitDate already holds
						// the new key's date from CheckKeyValueVailid.
						if (newDateKeyValue!=PlayerPrefs.GetString("SyroTec"))
						{
							PlayerPrefs.DeleteKey("SyroTec");
							PlayerPrefs.DeleteKey("initialOpenTime");
							PlayerPrefs.DeleteKey("nearestOpenDate");
						}
						PlayerPrefs.SetString("SyroTec",newDateKeyValue);
						Awake();
					}

				}
				else
				{
					warning=newDateKeyValue+"   无效的试用码，请重新输入(不含空格)！";
				}
			}
		}
		
		
		if (debugInfo)
		{
			GUI.Label(new Rect(0,0, 800,800),InfoString);
		}
	}

	private bool CheckDateVailid(int year,int month,int day)
	{
		// Accepts years 2013 to 3011. Short-circuit order matters: DaysInMonth is only reached
		// once month is known to be 1 to 12, because it throws otherwise.
		if (year>2012&&year<3012&&month>0&&month<13&&day>0&&day<=System.DateTime.DaysInMonth(year,month))
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	private bool CheckKeyValueVailid(string inputKey)
	{
		// A decoded key must read "year:month:day"; anything else, including an empty key, fails
		// here.
		string[] tempString=DecodeVlaueKEY(inputKey).Split(':');
		if (tempString.Length==3)
		{
			int varInt_year,varInt_month,varInt_day;
			if ((int.TryParse(tempString[0],out varInt_year))&&int.TryParse(tempString[1],out varInt_month)&&int.TryParse(tempString[2],out varInt_day))
			{
				if (CheckDateVailid(varInt_year,varInt_month,varInt_day))
				{
					// Success has the side effect of replacing limitDate, which Awake and OnGUI
					// rely on afterwards.
					limitDate=new System.DateTime(varInt_year,varInt_month,varInt_day);
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				InfoString=InfoString+this.name+"  "+inputKey+"  序列号无效，请重新输入\n";
				return false;
			}
		}
		else
		{
			InfoString=InfoString+this.name+inputKey+"序列号无效，请重新输入2\n";
			return false;
		}
	}

	/// <summary>
	/// No zero padding, e.g. 2014:1:5.
	/// </summary>
	private void SetTimeKey(string keyName,int year,int mouth,int day)
	{
		string dateString=year.ToString()+":"+mouth.ToString()+":"+day.ToString();
		PlayerPrefs.SetString(keyName,dateString);
	}

	/// <summary>
	/// int.Parse throws on a missing or malformed value; Awake only calls this after both keys have
	/// been written.
	/// </summary>
	private System.DateTime GetTimeKey(string keyName)
	{
		string tempString=PlayerPrefs.GetString(keyName);
		int[] dateInt= new int[3];
		dateInt[0]=int.Parse(tempString.Split(':')[0]);
		dateInt[1]=int.Parse(tempString.Split(':')[1]);
		dateInt[2]=int.Parse(tempString.Split(':')[2]);
		return new System.DateTime(dateInt[0],dateInt[1],dateInt[2]);
	}

	/// <summary>
	/// Builds the plain text as one digit plus "year:month:day", where the digit is the last digit
	/// of month times day, with month 10 replaced by 7. Example for 2014-1-1 with pin "AAAAAAAA":
	/// the text is "12014:1:1", varInt = '1' (49), and character 0 becomes 79 ('O'). Character 1
	/// ('2', 50) becomes 50+17+(56+53)%15 = 71 ('G').
	/// </summary>
	private string EncodeValueKEY(int year,int month,int day)
	{
		int monthInt=0;
		if (month==10)
		{
			monthInt=7;
		}
		else
		{
			monthInt=month;
		}
		string testVarString=((monthInt*day)).ToString();
		testVarString=testVarString.Substring(testVarString.Length-1);

		testVarString=testVarString+year.ToString()+":"+month.ToString()+":"+day.ToString();
		char[] varData=testVarString.ToCharArray();


		int varInt=0;


		varInt=varData[0];
		
		
		for (int varIndex=0;varIndex<varData.Length;varIndex++)
		{
			if (varIndex==0)
			{
				varData[varIndex]=(char)(varData[varIndex]+30);
			}
			else if (varIndex<addCodeChar.Length)
			{
				varData[varIndex]=(char)(varData[varIndex]+17+((7+varInt)*varIndex+addCodeChar[varIndex])%15);
			}
			else
			{
				varData[varIndex]=(char)(varData[varIndex]+17+(7+varInt)*varIndex%15);
			}
		}
	
		// The key is also kept in the public dateKeyValue field.
		dateKeyValue=new string (varData);
		Debug.Log(dateKeyValue);
		return dateKeyValue;
	}

	private string DecodeVlaueKEY(string inKeyValue)
	{
		if (inKeyValue!="")
		{
			Debug.Log(inKeyValue);

			int varInt=0;
			// Reverses EncodeValueKEY: the first character minus 30 restores varInt. After it is
			// dropped, remaining index i matches encoder index i+1, hence addCodeChar[i+1] and the
			// Length-1 bound.
			varInt=inKeyValue.ToCharArray()[0]-30;
			inKeyValue=inKeyValue.Substring(1);
			char[] varData=inKeyValue.ToCharArray();

			for (int i=0;i<varData.Length;i++)
			{
				if (i<addCodeChar.Length-1)
				{
					varData[i]=(char)(varData[i]-((7+varInt)*(i+1)+addCodeChar[i+1])%15-17);

				}
				else
				{
					varData[i]=(char)(varData[i]-(7+varInt)*(i+1)%15-17);
				}
			}

			Debug.Log(new string (varData) );
		
			return new string (varData);
		}
		else
		{
			return inKeyValue;
		}
	}

}
