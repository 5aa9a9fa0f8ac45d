/*
 * Scales a plane on Awake so its height is pixelHeight divided by a zoom taken from the screen
 * height and Camcorder.current.size, clamped to the limits, with the width keeping the pixel
 * aspect ratio.
 */
using UnityEngine;
using SoManyMe;

public class PixelScale : MonoBehaviour 
{
	public Transform plane;

	public int pixelWidth = 64;
	public int pixelHeight = 64;

	public float minHeight = 1.0f;
	public float maxHeight = 3.0f;
	
	void Awake () 
	{
		ReloadPixelScale();
	}

	public void ReloadPixelScale()
	{
		float zoom = Screen.height / Camcorder.current.size / 2.0f;
		Vector3 scale = new Vector3();
		// With 720 rows and size 6, zoom is 60, so 64 pixels gives 1.07, which is inside 1 to 3.
		scale.y = Mathf.Clamp(pixelHeight / zoom, minHeight, maxHeight);
		scale.x = (scale.y / pixelHeight) * pixelWidth;
		scale.z = 1;
		
		plane.localScale = scale;
	}
}
