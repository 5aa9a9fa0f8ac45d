/*
 * Runs one wave of Duffling attacks. StepScheme launches the dufflings one after another, gapTime
 * apart, from just past the left or right edge. It then waits until every launch coroutine has
 * finished. Each launch slides a Duffling in, aims it at the player's position mapped into
 * dufflingCamera space, shows a warning path, turns toward the target and dashes in a straight
 * line for exitTime. mLaunchingDuffling counts the running launches; StopAllActions zeroes it and
 * hides everything.
 */
using System;
using UnityEngine;
using System.Collections;

public class DufflingScheme:MonoBehaviour
{
	//SFX
	public SFX dufflingDash;
	public SFX dufflingWarning;
	
	//Time
	public float enterTime = 1;
	public float standbyTime = 1;
	public float exitTime = 1;
	public float gapTime = 0.5f;
	public float delayTime = 0.5f;
	
	public Camera	dufflingCamera;
	public Duffling[] dufflings;

	//Logic
	int mLaunchingDuffling;
	
	//Monobehavir
	void Awake()
	{
		for(int i = dufflings.Length - 1; i >= 0; i-- )
		{
			Duffling duffling = dufflings[i];
			// Records each Duffling's local position before any launch repositions it.
			duffling.startPoint = duffling.body.localPosition;
		}
	}
	//Public
	public IEnumerator StepScheme(float width)
	{
		int leftCount = 0;
		int rightCount = 0;
		
		// Each side's y range starts at -7..7. After the first pick on a side, that side is cut to
		// the opposite half, so two dufflings on one side get different halves. For example, y = 3
		// limits the next left pick to -7..0.
		float leftMin = -7;
		float leftMax = 7;
		float rightMin = -7;
		float rightMax = 7;
		
		for(int i = dufflings.Length - 1; i >= 0; i-- )
		{
			Duffling duffling = dufflings[i];
			float y;
			
			// && binds tighter than ||. A duffling goes left when the right side already has two,
			// or when the coin flip (0 or 1) is 1 and the left side has fewer than two. After two
			// have gone to each side, every further duffling goes left.
			if(rightCount == 2 || UnityEngine.Random.Range(0,2) == 1 && leftCount < 2)
			{
				y = UnityEngine.Random.Range(leftMin,leftMax);
				if(y > 0)  leftMax = 0;
				else       leftMin = 0;
				// Spawning 2 units past the edge starts the Duffling off screen on that side.
				StartCoroutine(StepLaunchDuffling(duffling,-width - 2,y));
				leftCount++;
			}
			else
			{
				y = UnityEngine.Random.Range(rightMin,rightMax);
				if(y > 0)  rightMax = 0;
				else       rightMin = 0;
				StartCoroutine(StepLaunchDuffling(duffling,width + 2,y));
				rightCount++;
			}
			yield return new WaitForSeconds(gapTime);
		}
		
		while(mLaunchingDuffling > 0)
		{
			yield return null;
		}
		StopAllCoroutines();
	}
	
	IEnumerator StepLaunchDuffling(Duffling duffling,float x,float y)
	{
		// The counter drops only when the coroutine runs to its end, so a launch stopped early
		// leaves it raised; StopAllActions zeroes it for that reason.
		mLaunchingDuffling ++;
		
		Vector3 p = new Vector3(x,y,0);
		duffling.body.localPosition = p;
		duffling.body.localRotation = Quaternion.identity;
		
		if(x < 0)
		{
			duffling.body.localScale = new Vector3(1,1,1);
			duffling.FaceRight();
		}
		else
		{
			duffling.body.localScale = new Vector3(-1,1,1);
			duffling.FaceLeft();
		}
		
		SMMTools.SetActive(duffling.gameObject,true);
		// Local scale x is 1 on the left and -1 on the right, so the entry moves 4 units inward.
		// For example, width 10 on the left goes from -12 to -8.
		yield return duffling.MoveTo(new Vector3(x + 4 * duffling.body.localScale.x,y,0),enterTime);
		
		// The player's position goes through viewport coordinates so that the target lands where
		// the player appears, in the Duffling camera's world.
		Vector3 vpPoint = World.camera.characterCamera.WorldToViewportPoint(World.current.player.body.position);
		Vector3 wPoint = dufflingCamera.ViewportToWorldPoint(vpPoint);
		duffling.path.body.position = duffling.body.position;
		duffling.path.body.rotation = FromUpToRotation(wPoint - duffling.body.position);
		duffling.sound.Play(dufflingWarning);
		duffling.path.ShowPath(0.5f);
		// Subtracting this object's position changes the world target into the coordinate that
		// RotateTo and the dash compare with the Duffling's local position.
		wPoint  -= transform.position;
		wPoint.z = 0;
		yield return duffling.RotateTo(wPoint,standbyTime);
		
		p = duffling.body.localPosition;
		Vector3 d = wPoint - p;
		d.Normalize();
		// The velocity is constant at speed units per second. The dash covers speed times exitTime
		// and does not stop at the target.
		d *= duffling.speed;
		
		World.current.SpawnAgentIfAvailable(Family.FX_DUFFON_IMPACT,duffling.body.position,Quaternion.identity);
		duffling.chargeParticle.Play(true);
		duffling.sound.Play(dufflingDash);
		
		float timer = 0;
		
		while(timer < exitTime)
		{
			float dt = Time.deltaTime;
			timer += dt;
			p += d * dt;
			duffling.body.localPosition = p;
			yield return null;
		}
		
		duffling.chargeParticle.Stop(true);
		
		mLaunchingDuffling --;
	}
	
	Quaternion FromUpToRotation(Vector3 b)
	{
		float b1 = Mathf.Atan2(b.y,b.x);
		// Subtracting 90 degrees turns the path's up axis, not its right axis, toward b. For
		// example, b = (0,1) gives an angle of 90, so the rotation is 0.
		return Quaternion.Euler(0,0,b1 * Mathf.Rad2Deg - 90);
	}
	
	public void StopAllActions()
	{
		StopAllCoroutines();
		
		// Stopped launch coroutines never run their decrement, so the count is reset here by hand.
		mLaunchingDuffling = 0;
		for(int i = dufflings.Length - 1; i >= 0; i-- )
		{
			Duffling duffling = dufflings[i];
			duffling.path.StopAllActions();
			duffling.StopAllActions();
			SMMTools.SetActive(duffling.gameObject,false);
		}
		SMMTools.SetActive(gameObject,false);
	}
}
