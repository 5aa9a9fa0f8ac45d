/*
 * Cloud that strikes BalloonStones entering its trigger with lightning. It plays the strike
 * animation and sound, calls the stone's OnHitStormyCloud, then passes the stone to
 * World.current.CallbackStone.
 */
using UnityEngine;

public class StormyCloud : MonoBehaviour
{
	public Renderer[] renderers;
	public Animation clip;
	Material mMaterial;
	public SFX lightningSound;
	public SFXSet sound;
	BalloonStone mLastStone;
	Collider mLastCollider;
	
	void Awake()
	{
		// One material instance is made from the first renderer and shared by all renderers.
		// OnDestroy destroys it, since instanced materials are not freed with the object.
		if(renderers.Length > 0)
		{
			mMaterial = renderers[0].material;
			for(int i = 0; i < renderers.Length; ++i)
			{
				renderers[i].sharedMaterial = mMaterial;
			}
		}
	}
	
	void OnDestroy()
	{
		if(mMaterial != null)
			Object.DestroyImmediate(mMaterial);
	}

	public void Strike()
	{
		clip.Play("Lightning_Struck");
		clip.PlayQueued("Lightning_Idle");
		sound.Play(lightningSound);
		sound.RemoveAllSources(1);
	}
	
	public void OnForwardTriggerEnter(Collider collider)
	{
		if(mLastCollider != collider)
		{
			mLastCollider = collider;
			mLastStone = null;
			GameObject game = collider.gameObject;
			int layer = game.layer;
			if(
				layer == World.BLOCK_OBSERVE_LAYER
				|| layer == World.BLOCK_HITAREA_LAYER
			) {
				mLastStone = game.GetComponent<BalloonStone>();
			}			
		}
		// The stone's family is checked as well as its component type.
		if(mLastStone != null && mLastStone.family == Family.BALLOON_STONE)
		{
			Strike();
			mLastStone.OnHitStormyCloud(this);
			World.current.CallbackStone(mLastStone);
		}
	}
	
}
