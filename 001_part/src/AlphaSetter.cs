/*
 * Fades every renderer under this object by writing an alpha into a named colour property of each
 * renderer's material, and destroys those materials again when the object is destroyed.
 */
using UnityEngine;

[System.Serializable]
public class AlphaSetter : MonoBehaviour
{
	public string colorName = "_Color";
	private bool hasChanges;
	private Renderer[] renderers;
	private float mAlpha;
	
	public void Awake ()
	{
		renderers = GetComponentsInChildren<Renderer>();
		SetAlpha(1);
	}
	
	public void SetAlpha (float alpha)
	{
		if (renderers==null) return;
		// mAlpha starts at 0, so the SetAlpha(1) call in Awake always passes this check and writes
		// full opacity.
		if (mAlpha != alpha)
		{
			mAlpha = alpha;
			hasChanges = true;
			for (int k=renderers.Length-1; k>=0; k--)
			{
				Renderer rend = renderers[k];
				Color color = rend.material.GetColor(colorName);
				color.a = alpha;
				rend.material.SetColor(colorName, color);
			}
		}
	}
	
	public void OnDestroy ()
	{
		if (hasChanges)
		{
			for (int k=renderers.Length-1; k>=0; k--)
			{
				Renderer rend = renderers[k];
				if (rend==null) continue;
				DestroyImmediate(rend.material);
			}
			hasChanges = false;
			renderers = null;
		}
	}
}
