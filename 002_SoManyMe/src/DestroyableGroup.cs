/*
 * Breaks a group of child transforms apart and puts them back. Awake records each child's local
 * pose, allocates the per-child arrays and optionally registers with the world's reset list, so it
 * must run before Explode. Explode gives each child a random velocity and spin and runs a
 * five-second coroutine that applies gravity. OnResetLevel restores the recorded poses and
 * reactivates the children.
 */
using UnityEngine;
using System.Collections;

public class DestroyableGroup : MonoBehaviour, IResettable 
{
	public Transform[] children;
	Vector3[] originPos;
	Quaternion[] originRot;
	float explodingTimer;
	Vector2[] velocity;
	float[] rotSpeed;
	public float gravity = -50;
	public bool resettable = true;
	
	void Awake()
	{
		if(resettable)
			World.current.AddResettable(this);
		originPos = new Vector3[children.Length];
		originRot = new Quaternion[children.Length];
		for(int i = children.Length - 1; i >= 0; --i)	
		{
			originPos[i] = children[i].localPosition;
			originRot[i] = children[i].localRotation;
		}
		velocity = new Vector2[children.Length];
		rotSpeed = new float[children.Length];
		explodingTimer = 0;
	}
	
	IEnumerator StepUpdate()
	{
		// Runs until the timer expires; OnResetLevel setting it to 0 also ends the loop on its
		// next check.
		while(explodingTimer > 0)
		{
			float dt = Time.deltaTime;
			float dv = gravity * dt;
			for(int i = children.Length - 1; i >= 0; --i)	
			{
				velocity[i].y += dv;
				children[i].localPosition += new Vector3(velocity[i].x * dt, velocity[i].y * dt, 0);
				children[i].Rotate(0,0, rotSpeed[i] * dt);
			}
			explodingTimer -= dt;
			yield return null;
		}
	}
	
	public void Explode()
	{
		for(int i = children.Length - 1; i >= 0; --i)	
		{
			// Horizontal speed falls in [-2.5, 2.5), upward speed in [10, 17), and spin in [-180,
			// 180) degrees per second.
			velocity[i].x = (Random.value - 0.5f) * 5;
			velocity[i].y = Random.value * 7 + 10;
			rotSpeed[i] = (Random.value - 0.5f) * 360;
		}
		explodingTimer = 5;
		StartCoroutine(StepUpdate());
	}
	
	public void SetChildrenActive(bool state)
	{
		for(int i = children.Length - 1; i >= 0; --i)	
		{
			SMMTools.SetActive(children[i].gameObject, state);
		}
	}
	
	public void OnResetLevel()
	{
		explodingTimer = 0;
		for(int i = children.Length - 1; i >= 0; --i)	
		{
			children[i].localPosition = originPos[i];
			children[i].localRotation = originRot[i];
		}
		SetChildrenActive(true);
	}
}
