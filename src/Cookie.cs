/*
 * Keeps one shared, lazily created instance holding a dictionary with at most one cookie string
 * under a fixed key; GetCookie returns that same dictionary.
 */
using UnityEngine;
using System.Collections.Generic;

public class Cookie 
{
    const string _cookieKey = "Cookie";
	
	static Cookie _instance;
	private Cookie() {}
	
	public static Cookie GetSharedInstance()
	{
		if (_instance == null)
		{
			_instance = new Cookie();
		}

		return _instance;
	}

	public bool IsSetCookie()
	{
		return _cookie.ContainsKey(_cookieKey);
	}

	public void SetCookie(string cookie)
	{
		// Dictionary.Add throws on an existing key, so call ClearCookie before storing a new
		// cookie.
		_cookie.Add(_cookieKey, cookie);
	}

	public void ClearCookie()
	{
		_cookie.Clear();
	}

	public Dictionary<string, string> GetCookie()
	{
		return _cookie;
	}

	Dictionary<string, string> _cookie = new Dictionary<string, string>();
}
