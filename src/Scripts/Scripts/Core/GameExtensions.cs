using System;
using System.Globalization;
using System.Text;

// Extension methods on framework types used across the game.
public static class GameExtensions
{
	// A number for the UI with its sign: "+5", "-0.25", "0".
	public static string NormSigned(this float value)
	{
		return value.ToString("+0.##;-0.##;0", CultureInfo.InvariantCulture);
	}

	public static int CeilToInt(this float value)
	{
		return (int)Math.Ceiling(value);
	}

	public static StringBuilder AppendFormatLine(this StringBuilder builder, string format, params object[] args)
	{
		return builder.AppendFormat(format, args).AppendLine();
	}

	// The localized text under the key, filled with the arguments, on a line of its own (as it is when its format is broken).
	public static StringBuilder AppendLocalizeFormatLine(this StringBuilder builder, string key, params object[] args)
	{
		string text = Localization.Localize(key);
		try
		{
			text = string.Format(text, args);
		}
		catch (FormatException)
		{
			UnityEngine.Debug.LogWarning("Bad localization format for " + key + ": " + text);
		}
		return builder.AppendLine(text);
	}
}
