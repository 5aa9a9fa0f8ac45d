using UnityEngine;

public class ShadyPlant : Agent, IResettable
{
	#region IResettable Implement

	public bool resettable;
	
	#endregion

	protected const int STATE_IDLING = 0;
	protected const int STATE_FRUIT = 1;
	protected const int STATE_DEAD = 7;
	
	public Animation clip;
	
	public KeyTrigger keyTrigger;
	public ParticleEmitter fumeEmitter;
	
	public RageSpore spore;
	public Transform neck;
	Quaternion mSporeRotation;
	
	public SFXSet sound;
	public SFX eatFruitSound;

	protected int mState;

	protected Quaternion mLookDefaultRotation;
	protected Quaternion mLookSporeRotation;
	protected Quaternion mLookRotation;

	public override int family {
		get {
			return Family.SHADY_PLANT;
		}
	}

	public override Vector3 origin
	{
		get {
			return body.position + body.up;
		}
	}


	public virtual void Awake()
	{
		if( resettable )
		{
			World.current.AddResettable(this);
		}

		if (spore == null)
		{
			Debug.LogWarning("plant:missing spore", gameObject);
		}
		
		keyTrigger.mOnKeyInsert = this.OnKeyTriggerInsert;
		keyTrigger.mOnKeyRelease = this.OnKeyTriggerRelease;
		
		mLookRotation = neck.localRotation;
		
		Vector3 tip = body.position + body.up*3.0f;
		neck.Rotate(0.0f, 0.0f, 
		            (180.0f / Mathf.PI) * Mathf.Atan2(neck.position.y - tip.y, neck.position.x - tip.x) 
		            + 90.0f - body.eulerAngles.z);
		
		mLookDefaultRotation = neck.localRotation;
		
		if (spore != null)
		{
			tip = spore.contractTip.position;
			
			neck.Rotate(0.0f, 0.0f, 
			            (180.0f / Mathf.PI) * Mathf.Atan2(neck.position.y - tip.y, neck.position.x - tip.x) 
			            + 90.0f - body.eulerAngles.z);
			
			mLookSporeRotation = neck.localRotation;
			
			mSporeRotation = spore.body.localRotation;
			
			fumeEmitter.emit = true;
		}
		else
		{
			fumeEmitter.emit = false;
			mLookSporeRotation = mLookDefaultRotation;
		}
		
		mState = STATE_IDLING;

		neck.rotation = mSporeRotation;
		
		ReloadClip();
		
		World.current.AddAgent( this );
	}

    #region Agent Implement

	public override void OnRegister()
	{
		World.current.mFlowers.Add(this);
	}
	
	public override void OnUnregister()
	{
		World.current.mFlowers.Remove(this);
	}

    #endregion
    
	public void ReloadClip()
	{
		clip["idle"].layer = 0;
		clip["idle"].wrapMode = WrapMode.Loop;
		
		clip["fruit_idle"].layer = 1;
		clip["fruit_idle"].wrapMode = WrapMode.Loop;
		
		clip["fruit"].layer = 2;
		clip["fruit"].wrapMode = WrapMode.Once;
		
		clip.Stop();
		
		clip["idle"].enabled = true;
		clip["idle"].weight = 1.0f;
	}
	
	public void OnKeyTriggerInsert()
	{
		sound.Play(eatFruitSound);
		sound.RemoveAllSources(4.0f);

		EmitFume(false);
		
		mState = STATE_FRUIT;
	}
	
	public void OnKeyTriggerRelease()
	{
		if (mState == STATE_DEAD)
			return;

		EmitFume(true);
		
		mState = STATE_IDLING;
	}

	public bool IsEmittingFume() {
		return (mState == STATE_IDLING);
	}

	public bool HasFruit() {
		return (mState == STATE_FRUIT);
	}

	protected void EmitFume(bool emit)
	{
		if (emit)
		{
			clip.Blend("fruit_idle", 0.0f);
			fumeEmitter.emit = true;
			
			if (spore != null)
				spore.Uncontract();
		}
		else
		{
			fumeEmitter.emit = false;
			
			clip.CrossFade("fruit_idle");
			clip.CrossFade("fruit");
			
			if (spore != null)
				spore.Contract();
		}
	}
	
	#region Reset
	
	public virtual void OnResetLevel()
	{
		mState = STATE_IDLING;
		
		SMMTools.SetActive(keyTrigger.gameObject, true);

		IKey key = keyTrigger.key;
		if (key != null) {
			keyTrigger.ReleaseKey();
			key.RespawnKey();
		}
		EmitFume(true);
	}

	#endregion

	public override void OnHitRocket(Agent rocket, Vector3 hitPoint) {
		if( rocket.family == Family.COMMANDO_BULLET )
		{
			rocket.Explode( hitPoint );
		}
		else
		{
			if (mState != STATE_DEAD)
			   sound.Play(eatFruitSound);
			rocket.Explode( hitPoint );
			OnDead();
		}
	}

	public override void OnHitTankieBeam(Agent sender) {
		OnDead();
	}

	public override void OnDead() {
		if (mState == STATE_DEAD)
			return;
		
		mState = STATE_DEAD;
		
		keyTrigger.ReleaseKey();
		SMMTools.SetActive(keyTrigger.gameObject, false);
		
		EmitFume(false);
	}
	
	protected virtual void LateUpdate() {
		float dt = Time.deltaTime;
		
		if (mState == STATE_DEAD) {
			mLookRotation = Quaternion.Lerp(mLookRotation, mLookDefaultRotation, 5.0f*dt);
		}
		else if (mState == STATE_FRUIT) {
			mLookRotation = Quaternion.Lerp(mLookRotation, mLookDefaultRotation, 5.0f*dt);
		}
		else {
			mLookRotation = Quaternion.Lerp(mLookRotation, mLookSporeRotation, 0.5f*dt);
		}
		
		neck.localRotation = mLookRotation;
	}
	
	#if UNITY_EDITOR
	
	protected virtual void OnDrawGizmos() {
		if (spore == null) {
			Color color = Color.red;
			color.a = 0.5f;
			Gizmos.color = color;
			
			Gizmos.DrawCube(transform.position + 1.5f*transform.up, transform.rotation * 
			                new Vector3(2.5f, 3.5f, 0.0f));
		}
	}
	
	#endif
}
