using UnityEngine;

// An int kept in PlayerPrefs under a key: the default until a value is set.
public class PrefsInt
{
	private readonly string key;
	private readonly int defaultValue;

	public PrefsInt(string key, int defaultValue)
	{
		this.key = key;
		this.defaultValue = defaultValue;
	}

	public void SetValue(int value)
	{
		PlayerPrefs.SetInt(key, value);
		PlayerPrefs.Save();
	}

	public static implicit operator int(PrefsInt prefs)
	{
		return PlayerPrefs.GetInt(prefs.key, prefs.defaultValue);
	}

	public override string ToString()
	{
		return ((int)this).ToString();
	}
}

// A string kept in PlayerPrefs under a key: the default until a value is set.
public class PrefsString
{
	private readonly string key;
	private readonly string defaultValue;

	public PrefsString(string key, string defaultValue)
	{
		this.key = key;
		this.defaultValue = defaultValue;
	}

	public void SetValue(string value)
	{
		PlayerPrefs.SetString(key, value);
		PlayerPrefs.Save();
	}

	public static implicit operator string(PrefsString prefs)
	{
		return prefs == null ? null : PlayerPrefs.GetString(prefs.key, prefs.defaultValue);
	}

	public override string ToString()
	{
		return this;
	}
}
