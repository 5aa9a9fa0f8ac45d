using UnityEngine;

/// <summary>
/// Active-state helpers kept from the Unity 3.5 port: there a GameObject had one `active` flag,
/// from Unity 4 on it is SetActive and activeSelf. Every script goes through these two calls so
/// the switch stays in one place.
/// </summary>
public static class SMMTools
{
	/// <summary>
	/// Turns the object itself on or off; its children follow through the hierarchy.
	/// </summary>
	public static void SetActive(GameObject go, bool active)
	{
		go.SetActive(active);
	}

	/// <summary>
	/// The object's own flag (the 3.5 `active`), true even while an inactive parent hides it.
	/// </summary>
	public static bool GetActive(GameObject go)
	{
		return go.activeSelf;
	}
}
