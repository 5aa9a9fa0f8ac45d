/*
 * A dragola variant that stays in place and charges a bat instead of moving. Its Update replaces
 * the base one entirely, so there is no movement, gravity or fall-death check, only fire-button
 * charging, bat visuals and appearance. It registers in the abandoned state; entering sets idling,
 * fire presses move to STATE_BATTING and add to battingPower, and BatterHit moves to STATE_BATTED,
 * which ignores presses until exiting resets the power. An optional delegate is told of entry,
 * exit, charge start and every charge.
 */
using UnityEngine;

public class DragolaBatter : Dragola {
	protected const int STATE_BATTING = 31;
	protected const int STATE_BATTED = 32;
	
	public Transform battingRotator;
	Quaternion mMaxBattingRotation;
	public Animation battingClip;
	
	public ParticleSystem battingParticle;
	public ParticleScaler battingParticleScaler;
	
	public int battingPower;
	public int maxBattingRotationPower = 50;
	public Vector3 maxBattingRotation;
	
	public float minBattingParticlePower = 30f;
	public float maxBattingParticlePower = 100f;
	public float minBattingParticlePowerScale = 0.5f;
	public float maxBattingParticlePowerScale = 3f;
	public SFX	battingSound;
	
	DragolaBatterDelegate mDelegate;
	
	public override void EnterDinosaur () {
		if (mDelegate != null) {
			mDelegate.OnPlayerEnterDragolaBatter(this);
		}
		base.EnterDinosaur ();
	}
	
	/// <summary>
	/// Stop, Play, Sample, Stop poses the bat at the clip's first frame without leaving it running.
	/// </summary>
	public override void ExitDinosaur () {
		base.ExitDinosaur ();
		battingPower = 0;
		
		// sample
		battingClip.Stop();
		battingClip.Play();
		battingClip.Sample();
		battingClip.Stop();
		
		if (mDelegate != null) {
			mDelegate.OnPlayerExitDragolaBatter(this);
		}
	}
	
	protected override void Awake () {
		base.Awake ();
		// Base Awake calls the overridden ReloadClip before this rotation is set.
		mMaxBattingRotation = Quaternion.Euler(maxBattingRotation);
	}
	
	public void SetDelegate(DragolaBatterDelegate sender) {
		mDelegate = sender;
	}
	public void UpdateBatterPilot(float dt) {
		if (World.current.IsPausing()) {
			return;
		}
		
		if (GamePad.level > 0) {
			return;
		}
		
		// The plumbbob is hidden on every unpaused frame while piloted.
		World.current.plumbbob.Hide();
		
		if (GamePad.GetButtonDown(GamePad.BUTTON_FIRE, cockpit.gamePadIndex)) {
			if (mState == STATE_BATTED) {
				return;
			}
			// The first press starts the clip and notifies the start; every press, the first
			// included, adds one power.
			if (mState != STATE_BATTING) {
				mState = STATE_BATTING;
				battingClip.Play();
				if (mDelegate != null) {
					mDelegate.OnDragolaBatterStartCharging(this);
				}
			}
			
			++battingPower;
			sound.Play(battingSound);
			if (mDelegate != null) {
				mDelegate.OnDragolaBatterCharging(this, battingPower);
			}
		}
	}
	
	protected override void Update () {
		float dt = Time.deltaTime;
		
		if (pilot) {
			UpdateBatterPilot(dt);
		}
		UpdateBatting(dt);
		UpdateAppearance(dt);
	}
	
	void UpdateBatting(float dt) {
		if (mState == STATE_ABANDON || mState == STATE_BATTED) {
			if (battingParticle.isPlaying) {
				battingParticle.Stop(true);
			}
			// While abandoned or batted, the bat eases back to rest at a factor of 5*dt.
			battingRotator.rotation = Quaternion.Lerp(battingRotator.rotation, Quaternion.identity, 5 * dt);
		}
		else {
			float power = battingPower;
			power /= maxBattingRotationPower;
			// Quaternion.Lerp clamps the fraction, so power 25 of 50 aims halfway and anything
			// past 50 holds the full rotation.
			Quaternion target = Quaternion.Lerp(Quaternion.identity, mMaxBattingRotation, power);
			battingRotator.rotation = Quaternion.Lerp(battingRotator.rotation, target, 5 * dt);
		
			power = battingPower;
			// Particles show from power 30; the scale maps 30..100 onto 0.5..3, so 65 gives 1.75.
			if (power < minBattingParticlePower) {
				if (battingParticle.isPlaying) {
					battingParticle.Stop(true);
				}
			}
			else {
				if (!battingParticle.isPlaying) {
					battingParticle.Play(true);
				}
				power = Mathf.InverseLerp(minBattingParticlePower, maxBattingParticlePower, power);
				battingParticleScaler.particleScale = Mathf.Lerp(minBattingParticlePowerScale, maxBattingParticlePowerScale, power);
			}
		}		
	}
	
	void Start() {
		World.current.AddAgent(this);
	}
	
	public bool IsBatting() {
		return mState == STATE_BATTING;
	}
	
	public void BatterHit() {
		// Only a charging batter can be hit; the clip snaps to its start pose and the whip swing
		// plays.
		if (mState == STATE_BATTING) {
			mState = STATE_BATTED;
			
			// Finish off 
			battingClip.Stop();
			battingClip.Play();
			battingClip.Sample();
			battingClip.Stop();

			sound.Play(whipSound);
			clip.Play("whip");
		}
	}
	
	protected override void ReloadClip () {
		base.ReloadClip ();
		battingClip["batting"].wrapMode = WrapMode.Loop;
		
		// sample
		battingClip.Stop();
		battingClip.Play();
		battingClip.Sample();
		battingClip.Stop();
	}

	public override void OnRegister () {
		base.OnRegister ();
		// After base registration, this puts the batter in the abandoned state, waiting at its
		// trigger with a crossfade to the off pose.
		mState = STATE_ABANDON;

		cockpit.Reset();
		SMMTools.SetActive(trigger.gameObject, true);
		shadowCaster.localScale = new Vector3(1, 0.9f, 1f);
		bodyCollider.enabled			= false;
		for (int i = fargoPlanes.Length - 1; i >= 0; --i) {
			SMMTools.SetActive(fargoPlanes[i], false);
		}
		pilot							= false;
		velocity.x						= 0;
		mApex							= 0;
		mLastSpringApex					= 0f;
		clip.CrossFade("off");
		clip.CrossFade("idle_off");

	}
	public override void OnUnregister() {
		mState = STATE_ABANDON;
		battingPower = 0;
		battingRotator.rotation = Quaternion.identity;
		battingParticle.Stop();
		battingParticle.Clear();
		battingParticleScaler.particleScale = minBattingParticlePowerScale;
		base.OnUnregister();
	}

}
