/*
 * Spring stone that deflects rockets and launches characters, playing a bounce animation that
 * faces the hitter. A rocket's direction is turned 90 degrees in the plane, alternating between
 * counter-clockwise and clockwise on each hit from the same side. Characters are handed
 * bounceHeight through OnHitSpringStone. When a shadow tags the stone, a Fargo is spawned in the
 * shadow's place with the stone's stored apex values and becomes the player.
 */
using UnityEngine;

public class SpringStone : Stone
{
	public Animation clip;
	public float bounceHeight = 4.0f;
	
	private bool mBulletLeftEven;
	private bool mBulletTopEven;
	private bool mBulletRightEven;
	private bool mBulletBottomEven;
	
	private Quaternion mLeft = Quaternion.Euler(0, 0, 90);
	private Quaternion mRight = Quaternion.Euler(0, 0, -90);
	
	public Collider triggerCollider;
	public SFX bounceSound;
	
	/// <summary>
	/// Copied into the Fargo spawned by OnShadowTag; only read in this class.
	/// </summary>
	internal float fargoApex;
	internal float fargoLastSpringApex;
	 
	public override int family
	{
		get
		{
			return Family.SPRING_STONE;
		}
	}
	
	public override void Awake()
	{
		base.Awake();
		// Keeps the stone's own collider from colliding with its trigger collider; repeated in
		// OnRegister when a pooled stone is reused.
		Physics.IgnoreCollision(collider, triggerCollider);
		ReloadClip();
	}
	
	public void ReloadClip()
	{
		clip["bounce-left"].layer = 1;
		clip["bounce-left"].wrapMode = WrapMode.Once;
		clip["bounce-left"].blendMode = AnimationBlendMode.Blend;
		
		clip["bounce-right"].layer = 1;
		clip["bounce-right"].wrapMode = WrapMode.Once;
		clip["bounce-right"].blendMode = AnimationBlendMode.Blend;
		
		clip["bounce-top"].layer = 1;
		clip["bounce-top"].wrapMode = WrapMode.Once;
		clip["bounce-top"].blendMode = AnimationBlendMode.Blend;
		
		clip["bounce-bottom"].layer = 1;
		clip["bounce-bottom"].wrapMode = WrapMode.Once;
		clip["bounce-bottom"].blendMode = AnimationBlendMode.Blend;
		
		clip["bounce-top-left"].layer = 1;
		clip["bounce-top-left"].wrapMode = WrapMode.Once;
		clip["bounce-top-left"].blendMode = AnimationBlendMode.Blend;
		
		clip["bounce-top-right"].layer = 1;
		clip["bounce-top-right"].wrapMode = WrapMode.Once;
		clip["bounce-top-right"].blendMode = AnimationBlendMode.Blend;
		
		clip["bounce-bottom-left"].layer = 1;
		clip["bounce-bottom-left"].wrapMode = WrapMode.Once;
		clip["bounce-bottom-left"].blendMode = AnimationBlendMode.Blend;
		
		clip["bounce-bottom-right"].layer = 1;
		clip["bounce-bottom-right"].wrapMode = WrapMode.Once;
		clip["bounce-bottom-right"].blendMode = AnimationBlendMode.Blend;
		
		// Stop all, then enable only idle on layer 0, so bounce clips on layer 1 override it when
		// played.
		clip["idle"].layer = 0;

		clip.Stop();
		clip["idle"].enabled = true;
	}

	public override void OnRegister()
	{
		base.OnRegister();
		Physics.IgnoreCollision(collider, triggerCollider);
		
		// Reset the per-side toggles so every spawn deflects its first rocket from each side the
		// same way.
		mBulletLeftEven = false;
		mBulletTopEven = false;
		mBulletRightEven = false;
		mBulletBottomEven = false;
		
		ReloadClip();
	}
	
    public override void OnUnregister()
    {
		sound.RemoveAllSources();
		
		base.OnUnregister();
    }
	
	private void PlayBounce(Vector3 position)
	{
		// Each axis becomes -1, 0 or 1 with a 0.3 dead zone; a hitter at offset (0.5, 0.1) gives
		// x=1, y=0 and plays bounce-right, while one within 0.3 on both axes plays nothing.
		Vector3 direction = position - body.position;
		int x = 0;
		int y = 0;
		
		if(direction.x > 0.3f)
		{
			x = 1;
		}
		else if( direction.x < -0.3f )
		{
			x = -1;
		}
		
		if( direction.y > 0.3f )
		{
			y = 1; 
		}
		else if( direction.y < -0.3f )
		{
			y = -1;
		}
		
		if(x == 0 && y == 0)
		{
			return;
		}
		
		if(y == 1)
		{
			if (x == 1)
			{
				// Stopping before playing restarts the clip from its first frame even if it is
				// still running.
				clip.Stop("bounce-top-right");
				clip.Play("bounce-top-right");
			}
			else if (x == 0)
			{
				clip.Stop("bounce-top");
				clip.Play("bounce-top");
			}
			else if (x == -1)
			{
			
				clip.Stop("bounce-top-left");
				clip.Play("bounce-top-left");
			}
		}
		else if (y == 0)
		{
			if (x == 1)
			{
				clip.Stop("bounce-right");
				clip.Play("bounce-right");
			}
			else if (x == -1)
			{
				clip.Stop("bounce-left");
				clip.Play("bounce-left");
			}
		}
		else if (y == -1)
		{
			if (x == 1)
			{
				clip.Stop("bounce-bottom-right");
				clip.Play("bounce-bottom-right");
			}
			else if (x == 0)
			{
				clip.Stop("bounce-bottom");
				clip.Play("bounce-bottom");
			}
			else if (x == -1)
			{
				clip.Stop("bounce-bottom-left");
				clip.Play("bounce-bottom-left");
			}
		}		
	}
	
	public override void OnHitRocket(Agent agent, Vector3 hitPoint)
	{
		Rocket rocket = (Rocket)agent;
		Vector3 direction = rocket.direction;
		// The dominant axis of the rocket's travel picks which toggle flips. Euler z +90 maps
		// (x,y) to (-y,x): a rocket moving (-1,0) flips mBulletLeftEven to true and turns to
		// (0,-1); the next one moving left flips it back and turns to (0,1).
		if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
		{
			if (direction.x < 0)
			{
				mBulletLeftEven = (mBulletLeftEven == true ? false : true);
				rocket.direction = (mBulletLeftEven == true ? mLeft : mRight) * rocket.direction;
			}
			else
			{
				mBulletRightEven = (mBulletRightEven == true ? false : true);
				rocket.direction = (mBulletRightEven == true ? mLeft : mRight) * rocket.direction;
			}
		}
		else
		{
			if (direction.y < 0)
			{
				mBulletBottomEven = (mBulletBottomEven == true ? false : true);
				rocket.direction = (mBulletBottomEven == true ? mLeft : mRight) * rocket.direction;
			}
			else
			{
				mBulletTopEven = (mBulletTopEven == true ? false : true);
				rocket.direction = (mBulletTopEven == true ? mLeft : mRight) * rocket.direction;
			}
		}
				
		sound.Play(bounceSound);
		
		PlayBounce(agent.body.position);
		
		// Launch rotation is refreshed after the direction changes and before relaunching.
		rocket.ReloadLaunchRotation();
		rocket.Launch();
	}
	
	internal void OnHitCharacter(Agent agent)
	{
		agent.OnHitSpringStone(this, bounceHeight);
		sound.Play(bounceSound);
		PlayBounce(agent.body.position);
	}
	
	public override void OnShadowTag( Agent sender)
	{
		Shadow target = sender as Shadow;
		
		// The Fargo takes the shadow's position, characterKey, friendIndex and the stored apex
		// values before ReloadCostume, the bridge reload and the switch of player and camera.
		Fargo fargo = (Fargo)World.current.SpawnAgent(Family.FARGO, target.body.position, Quaternion.identity);
		fargo.characterKey = target.characterKey;
		fargo.friendIndex = target.friendIndex;
		
		
		fargo.apex = fargoApex;
		fargo.lastSpringApex = fargoLastSpringApex;
		
		fargo.ReloadCostume();
		
		World.current.ReloadFargoBridge();
		
		World.current.SetPlayerWithoutPlumbBob(fargo, 0.0f);
		World.camera.SetTarget(fargo.body);
	}
}
