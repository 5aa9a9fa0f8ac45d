/*
 * Moves a platform along the straight track from a to b, driven by a Device whose value runs from
 * 0 at a to 1 at b. Awake reads the starting value from where the platform sits, sets how fast the
 * value may change and subscribes. After that, each value change repositions the platform and
 * starts or stops the moving sound.
 */
using UnityEngine;
using System.Collections;

public class MovingPlatform : MonoBehaviour
{
	public Transform platform;
	public Transform a;
	public Transform b;
	public Device device;
	public SFXSet sound;
	public SFX movingSound;
	private bool platformMovingLastFrame = false;
	
	public float speed = 3;
	
	private float previousValue;
	
	public void Awake()
	{
		Vector3 v = a.position - b.position;
		float absX = Mathf.Abs(v.x);
		float absY = Mathf.Abs(v.y);
		
		if (absX > absY)
		{			
			device.value = Mathf.Clamp01(Mathf.InverseLerp(a.position.x, b.position.x, platform.position.x));
			device.initialValue = device.value;
		}
		else
		{
			device.value = Mathf.Clamp01(Mathf.InverseLerp(a.position.y, b.position.y, platform.position.y));
			device.initialValue = device.value;
		}
		
		// Converts the world speed into a rate on the 0..1 value: speed 3 over a 6-unit track
		// gives 0.5.
		device.chargeSpeed = speed / (a.position - b.position).magnitude;
		
		platform.position = Vector3.Lerp(a.position, b.position, device.value);
		
		device.OnDeviceValueChanged += OnDeviceValueChanged;
	}
	
	public void OnDeviceValueChanged(float value)
	{
		if (sound != null)
		{
			if (value >= 1.0f || value <= 0f)
			{
				if (gameObject.activeInHierarchy)
				{
					StartCoroutine(StopSoundOnNext2FrameRoutine());
				}
			}
			else
			{
				sound.Play(movingSound);
			}
		}
		
		platform.position = Vector3.Lerp(a.position, b.position, value);
		
		previousValue = value;
	}
	
	IEnumerator StopSoundOnNext2FrameRoutine()
	{
		yield return null;
		yield return null;
		
		// Checked again after two frames, so the sound is not stopped if the value has moved off
		// the end since.
		if (previousValue >= 1.0f || previousValue <= 0f)
		{
			sound.Stop(movingSound);
		}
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
				BoxCollider collider = platform.GetComponent<BoxCollider>();
				if (collider != null)
				{
					Gizmos.DrawWireCube(a.position, new Vector3(collider.size.x, collider.size.y, 1f));
					Gizmos.DrawWireCube(b.position, new Vector3(collider.size.x, collider.size.y, 1f));
				}
			}			
		}
	}
}
