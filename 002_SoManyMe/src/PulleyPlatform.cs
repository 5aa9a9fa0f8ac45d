/*
 * One side of a pulley. While its trigger is touched it reports sign to the Pulley, and
 * ReloadPosition places the platform between a and b at pulley.value. ReloadClip sets idle_load
 * looping on layer 0 at full weight, and loaded_down looping on layer 1 at zero weight.
 */
using UnityEngine;

public class PulleyPlatform : MonoBehaviour {
	
	public Pulley pulley;
	public int sign;
	public Transform platform;
	public Transform a;
	public Transform b;
	public Animation clip;
	
	public SFXSet sound;
	private Collider mLastCollider;
	
	void Awake () {
		ReloadClip();
	}
	
	public void ReloadClip () {
		clip["idle_load"].layer = 0;
		clip["idle_load"].wrapMode = WrapMode.Loop;

		clip["loaded_down"].layer = 1;
		clip["loaded_down"].wrapMode = WrapMode.Loop;

		clip.Stop();
		
		clip["idle_load"].enabled = true;
		clip["idle_load"].weight = 1;

		clip["loaded_down"].enabled = true;
		clip["loaded_down"].weight = 0;
	}	
	
	void ReportCollider (Collider collider)
	{
		if (World.current.player != null)
		{
			// Measures the player against the platform top, 0.5 above its pivot. Being level
			// within 0.1 and within 1.5 sideways reports; so does being anywhere lower.
			Vector3 v = World.current.player.body.position - (platform.position + Vector3.up * 0.5f);
			if (-0.1f <= v.y && v.y <= 0.1f)
			{
				if (-1.5f <= v.x && v.x <= 1.5f)
				{
					pulley.Report(sign);
				}
			} 
			else if (v.y < - 0.1f)
			{				
				pulley.Report(sign);
			} 
		}
	}
	
	void OnTriggerEnter (Collider collider) 
	{
		ReportCollider(collider);
	}
	
	void OnTriggerStay (Collider collider) 
	{
		ReportCollider(collider);
	}
	
	public void ReloadPosition () 
	{		
		platform.position = Vector3.Lerp(a.position, b.position, pulley.value);
	}
		
	public void OnDrawGizmos()
	{
		if (a != null &&
			b != null)
		{
			Gizmos.color = Color.white;			
			Gizmos.DrawLine (a.position, b.position);
			
			Color color = Color.white;
			color.a = 0.2f; 
			
			Gizmos.color = color;
			if (platform != null)
			{
				Gizmos.DrawWireCube(a.position, new Vector3(3,1,1));
				Gizmos.DrawWireCube(b.position, new Vector3(3,1,1));
			}			
		}
	}

}
