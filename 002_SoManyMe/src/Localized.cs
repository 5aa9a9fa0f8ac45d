using UnityEngine;

/// <summary>
/// Every title in Level passes through here, so the strings that appear on screen are exactly the
/// literals used in Level.
/// </summary>
public static class Localized
{
	// --------------------------------------------------------------------------------------
	// Returns the source text unchanged.
	public static string
	Text(string source)
	{
		return source;
	}

	// --------------------------------------------------------------------------------------
	// Returns the source text unchanged.
	public static string
	Text(string source, string key)
	{
		return source;
	}
}
