/*
 * Keeps one persistent SystemData object that holds the current UI language, its localized strings
 * and the font to draw them with, plus on/off settings for music, sound effects and push stored
 * through DefineManager. The first read of Get builds the object, and Awake picks a language from
 * a stored define or the device language and hands it to ChangeLanguage. ChangeLanguage loads an
 * XML string table from Resources, swaps the font, writes the choice back to the defines and has
 * UserData rebuild its character info. Text components are filled through GetLanguageString and
 * the SetLanguage methods, which read the shared dictionary and font.
 */
using UnityEngine;
using System.Collections.Generic;
using Defines;
using WebProtocol.Memory.ToClient;
using System.Xml;
using UnityEngine.UI;

public class SystemData : MonoBehaviour
{
	/// <summary>
	/// Font that SetLanguageByKey and SetLanguageByString put on each text; Awake loads a first
	/// font and ChangeLanguage replaces it when it loads a table for a language it has a branch
	/// for.
	/// </summary>
	private Font _font;

    public SystemData GetInstance()
    {
        return instance;
    }

    private static SystemData instance = null;
    
    /// <summary>
    /// Lazily creates the singleton: AddComponent runs Awake at once, so the language table is
    /// loaded before the first Get returns, and DontDestroyOnLoad keeps the object and its state
    /// across scene loads.
    /// </summary>
    public static SystemData Get
    {
        get
        {
            if (instance == null)
            {
                var go = new GameObject();
                go.name = typeof(SystemData).Name;

                instance = go.AddComponent<SystemData>();

                DontDestroyOnLoad(go);
            }

            return instance;
        }
    }

    private void Awake()
    {
        NLOG.Nlog(GetType().ToString(), "Awake", string.Empty);

		_font = Resources.Load<Font>("Font/editundo");
		InitLanguage ();
    }

    /// <summary>
    /// Defaults used when neither a stored define nor a listed device language is found, in which
    /// case Japanese is loaded.
    /// </summary>
    private LANGUAGE _language = LANGUAGE.JAPANES;
	private string _languageString = "日本語";
	private Dictionary<string, string> _languageDictionary = new Dictionary<string, string>();
	private void InitLanguage()
	{
		NLOG.Nlog (GetType ().ToString (), "InitLanguage", Application.systemLanguage.ToString ());

		// A choice stored by an earlier ChangeLanguage wins over the device language; the enum is
		// read back from its int form together with its display string.
		if (DefineManager.Instance().IsDefine(DefineType.LANGUAGE))
		{
			_language = (LANGUAGE)(int.Parse (DefineManager.Instance().GetDefine(DefineType.LANGUAGE).ToString ()));
			_languageString = DefineManager.Instance().GetDefine(DefineType.LANGUAGE_STRING).ToString ();
		}
		else
		{
			//kor
			if(Application.systemLanguage == SystemLanguage.Korean)
			{
				_language = LANGUAGE.KOREAN;
				_languageString = "한국어";
			}
			//jpn
			else if(Application.systemLanguage == SystemLanguage.Japanese )
			{
				_language = LANGUAGE.JAPANES;
				_languageString = "日本語";
			}
			//chs_smpl
			else if(Application.systemLanguage == SystemLanguage.ChineseSimplified)
			{
				_language = LANGUAGE.CHINES_SIMPLIFED;
				_languageString = "中文（简体）";
			}
			//chs_tdtl
			else if(Application.systemLanguage == SystemLanguage.ChineseTraditional)
			{
				_language = LANGUAGE.CHINES_TRADITINAL;
				_languageString = "中文（繁體）";
			}
			//eng
			else if(Application.systemLanguage == SystemLanguage.English )
			{
				_language = LANGUAGE.ENGLISH;
				_languageString = "English";
			}
			//esp
			else if(Application.systemLanguage == SystemLanguage.Spanish )
			{
				_language = LANGUAGE.SPANISH;
				_languageString = "Spanish";
			}
			//rus
			else if(Application.systemLanguage == SystemLanguage.Russian )
			{
				_language = LANGUAGE.RUSIAN;
				_languageString = "Russian";
			}
		}

		// At this point _language already equals the argument, so ChangeLanguage loads the table
		// only because the dictionary is still empty on this first call.
		ChangeLanguage (_language);
	}

	/// <summary>
	/// Reloads only when the dictionary is empty or the language differs; a repeat call with the
	/// current language skips the load but still rewrites the defines and calls InitCharacterInfo.
	/// </summary>
	public void ChangeLanguage(LANGUAGE language)
	{
        NLOG.Nlog(GetType().ToString(), "ChangeLanguage", language.ToString());

		if (_languageDictionary.Count == 0 || _language != language) 
		{

			// Starts as the Japanese table, so a language with no branch below, such as
			// CHINES_SIMPLIFED, loads Mit_jpn and keeps whatever font is already set.
			string fileName = "Mit_jpn";
			//jpn
			if (language == LANGUAGE.JAPANES) {
				fileName = "Mit_jpn";
				_font = Resources.Load<Font>("Font/JP_hanazome");

			} 
			//kor
			else if (language == LANGUAGE.KOREAN) {
				fileName = "Mit_kor";
				_font = Resources.Load<Font>("Font/NanumPen");
			} 
			//chs_td
			else if (language == LANGUAGE.CHINES_TRADITINAL) {
				fileName = "Mit_chs_td";
				_font = Resources.GetBuiltinResource<Font>("Arial.ttf");
			} 
			//eng
			else if (language == LANGUAGE.ENGLISH) {
				fileName = "Mit_eng";
				_font = Resources.Load<Font>("Font/GochiHand-Regular");
			} 
			//esp
			else if (language == LANGUAGE.SPANISH) {
				fileName = "Mit_esp";
				_font = Resources.Load<Font>("Font/GochiHand-Regular");
			} 
			//rus
			else if (language == LANGUAGE.RUSIAN) {
				fileName = "Mit_rus";
				_font = Resources.Load<Font>("Font/Caveat-Bold");
			} 

			TextAsset textAssets = Resources.Load("LocalizationText/" + fileName) as TextAsset;
			XmlDocument xmlDoc = new XmlDocument();
			// A null resolver keeps the parser from fetching external DTDs or entities while
			// parsing the text.
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml(textAssets.text);

			// Cleared only after the new file parsed, so a parse exception leaves the old table in
			// place; each child of text/MITANEX becomes one entry keyed by element name, and a
			// repeated name makes Add throw.
			_languageDictionary.Clear();
			XmlNode node = xmlDoc.SelectSingleNode("text/MITANEX");
			foreach (XmlNode entry in node)
			{
				_languageDictionary.Add (entry.LocalName, entry.InnerText);
			}
			// Looks the language's own display name up in the table just loaded, so it must follow
			// the fill; a missing key yields null.
			_languageString = GetLanguage (language);

			if (_language != language) {
				_language = language;
			}
		}

		_language = language;
		DefineManager.Instance().SetDefine(DefineType.LANGUAGE, (int)_language);
		DefineManager.Instance().SetDefine(DefineType.LANGUAGE_STRING, _languageString);

		UserData.Get.InitCharacterInfo ();
	}


	public LANGUAGE GetLanguage()
    {
		return _language;
	}
	public string GetLanguage(LANGUAGE lang)
	{
		if (lang == LANGUAGE.KOREAN) 
		{
			return GetLanguageString("Language_Kor");
		} 
		else if (lang == LANGUAGE.ENGLISH) 
		{
			return GetLanguageString("Language_Eng");
		} 
		else if (lang == LANGUAGE.JAPANES) 
		{
			return GetLanguageString("Language_Jpn");
		} 
		else if (lang == LANGUAGE.CHINES_TRADITINAL) 
		{
			return GetLanguageString("Language_Chi_Td");
		} 
		else if (lang == LANGUAGE.SPANISH) 
		{
			return GetLanguageString("Language_Esp");
		} 
		else if (lang == LANGUAGE.RUSIAN) 
		{
			return GetLanguageString("Language_Rus");
		} 
		else 
		{
			return GetLanguageString("Language_Jpn");
		} 
	}
	/// <summary>
	/// Returns null, with a warning naming the key and current language, when the key is absent, so
	/// SetLanguageByKey then sets null text.
	/// </summary>
	public string GetLanguageString(string key)
	{
		if (_languageDictionary.ContainsKey (key)) 
		{
			return _languageDictionary [key];
		} 
		else 
		{
			Debug.LogWarning("Not exist localize key : " + key + " [ " + _language + " ] ");
			return null;
		}
	}
	public void SetLanguageByKey(Text text, string key)
	{
		text.text = GetLanguageString (key);
		text.font = _font;
	}
	public void SetLanguageByString(Text text, string str)
	{
		text.text = str;
		text.font = _font;
	}

	/// <summary>
	/// Sets a font for an explicit language without changing _font or the text; languages not
	/// listed get the Japanese font.
	/// </summary>
	public void SetLanguageFont(Text text, LANGUAGE lan)
	{
		NLOG.Nlog ("SystemData", "SetLanguageFont", lan.ToString() + " : " + text);

		//kor
		if(lan == LANGUAGE.KOREAN)
		{
			text.font = Resources.Load<Font>("Font/NanumPen");
		}
		//eng
		else if(lan == LANGUAGE.ENGLISH)
		{
			text.font = Resources.Load<Font>("Font/GochiHand-Regular");
		}
		//jpn
		else if(lan == LANGUAGE.JAPANES)
		{
			text.font = Resources.Load<Font>("Font/JP_hanazome");
		}
		//chs_td
		else if(lan == LANGUAGE.CHINES_TRADITINAL)
		{
			text.font = Resources.GetBuiltinResource<Font> ("Arial.ttf");
			return;
		}
		//esp
		else if(lan == LANGUAGE.SPANISH)
		{
			text.font = Resources.Load<Font>("Font/GochiHand-Regular");
		}
		//rus
		else if(lan == LANGUAGE.RUSIAN)
		{
			text.font = Resources.Load<Font>("Font/Caveat-Bold");
		}
		else
		{
			text.font = Resources.Load<Font>("Font/JP_hanazome");
		}
	}

	public void SetBGM(bool isOn)
	{
		// Stored inverted: on is 0 and off is 1, so SetBGM(true) writes 0 and GetBGM parses 0 back
		// to true; the SFX and PUSH pairs use the same encoding.
		DefineManager.Instance ().SetDefine (DefineType.SOUND_BGM, isOn ? 0 : 1);
	}
	public bool GetBGM()
	{
		int stored = int.Parse ( DefineManager.Instance ().GetDefine (DefineType.SOUND_BGM).ToString() );
		return stored == 0 ? true : false;
	}
	public void SetSFX(bool isOn)
	{
		DefineManager.Instance ().SetDefine (DefineType.SOUND_SFX, isOn ? 0 : 1);
	}
	public bool GetSFX()
	{
		int stored = int.Parse ( DefineManager.Instance ().GetDefine (DefineType.SOUND_SFX).ToString() );
		return stored == 0 ? true : false;
	}
	
	public void SetPUSH(bool isOn)
	{
		DefineManager.Instance ().SetDefine (DefineType.PUSH, isOn ? 0 : 1);
	}
	public bool GetPUSH()
	{
		int stored = int.Parse ( DefineManager.Instance ().GetDefine (DefineType.PUSH).ToString() );
		return stored == 0 ? true : false;
	}
}
