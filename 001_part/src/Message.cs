/*
 * Sets the text of every child TextMesh and the _Color of its own material. When shrinkToFit is
 * on, it rescales itself uniformly each frame so its rendered width stays within width.
 */
using UnityEngine;

[System.Serializable]
public class Message : MonoBehaviour {
	public Color color = Color.white;
	public bool shrinkToFit;
	public float width;
	private Transform body;

	public void Awake ()
	{
		body = transform;
		SetColor(color);
	}
	
	public void SetText (string text)
	{
		TextMesh[] texts = GetComponentsInChildren<TextMesh>();
		for (int k=texts.Length-1; k>=0; k--)
		{
			texts[k].text = text;
		}
	}
	
	public void SetColor (Color c)
	{
		color = c;
		if (renderer.material.HasProperty("_Color"))
			renderer.material.SetColor("_Color", color);
	}
	
	public void Update ()
	{
		if (shrinkToFit)
		{
			// Dividing by lossyScale gives the unscaled width; for example, len 4 and width 2 give
			// a scale of 0.5.
			float len = renderer.bounds.size.x / body.lossyScale.x;
			if (len > width && width>0)
			{
				float aspect = width/len;
				body.localScale = aspect * Vector3.one;
			}
			else
				body.localScale = Vector3.one;
		}
	}
}
