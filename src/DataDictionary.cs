/*
 * Wraps a string-keyed dictionary whose values are held as strings. The int and float setters
 * convert with ToString, and the getters parse back, so a missing key gives an empty string or 0.
 */
using UnityEngine;
using System.Collections.Generic;
 
public class DataDictionary
{
	// main dict
	private Dictionary<string, object> m_data;

	// constructors
	public DataDictionary(Dictionary<string, object> inDict)
	{
		m_data = inDict;
	}

	public DataDictionary()
	{
		m_data = new Dictionary<string, object>();
	}
	
	public string GetValue(string key)
	{
		if (m_data.ContainsKey(key))
		{
			return (string)m_data[key];
		}
		return string.Empty;
	}

	public int GetInt(string key)
	{
		if (m_data.ContainsKey(key))
		{
			int result;
			// A present but unparsable value such as "abc" also yields 0, because TryParse sets
			// result to 0 on failure.
			int.TryParse(GetValue(key), out result);
			return result;
		}
		return 0;
	}
	
	public float GetFloat(string key)
	{
		if (m_data.ContainsKey(key))
		{
			float result;
			float.TryParse(GetValue(key), out result);
			return result;
		}
		return 0.0f;
	}
	
	public void SetValue(string key, string value)
	{
		if(m_data.ContainsKey(key) == false)
		{
			m_data.Add(key, value);
		}
		else
		{
			m_data[key] = value;
		}
	}

	public void SetValue(string key, int value)
	{
		string str = value.ToString();
		SetValue(key, str);
	}

	public void SetValue(string key, float value)
	{
		string str = value.ToString();
		SetValue(key, str);
	}

	public void ClearValue(string key)
	{
		m_data.Remove(key);
	}
}
