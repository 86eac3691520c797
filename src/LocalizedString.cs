using UnityEngine;

// Text shown to the player, set in code or in the inspector. It keeps its source text
// and reads as a string wherever one is expected.
[System.Serializable]
public class LocalizedString
{
	public string m_string;

	public LocalizedString()
	{
		m_string = string.Empty;
	}

	public LocalizedString(string text)
	{
		m_string = text;
	}

	public override string ToString()
	{
		return m_string;
	}

	public override int GetHashCode()
	{
		return m_string != null ? m_string.GetHashCode() : 0;
	}

	public static implicit operator string(LocalizedString text)
	{
		return ((object)text != null) ? text.m_string : null;
	}
}
