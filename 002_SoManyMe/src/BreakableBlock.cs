/*
 * Destructible block that explodes when hit by a rocket, a tankie beam, a trooper bullet, or the
 * Dragola's whip or scream. It passes both explosions and quakes on to its neighbours after short
 * delays. Awake can register it for level resets and as a tank target, caches its collider and
 * sets up its animation layers. Explode is guarded by mExploded and Quake by a timestamp, so
 * chains through neighbours that link back do not loop. OnResetLevel stops any pending chain and
 * restores the block.
 */
using UnityEngine;
using System.Collections;

public class BreakableBlock : Agent, IResettable, ITankTarget
{
	public bool resettable;
	
	public bool tankTarget;
	public float explosionRadius = 1;
	
	/// <summary>
	/// The collider is cached so that ExplodeSelf can disable it and OnResetLevel can enable it
	/// again.
	/// </summary>
	private Collider mCollider;
	
	public BreakableBlock[] neighbours;
	public ParticleEmitter[] explodeEmitters;
	
	public Animation clip;
	
	public SFXSet	sound;
	public SFX		explosionSound;
	
	private float mLastQuakeTime;
	
	public override int family
	{
		get
		{
			return Family.BREAKABLE_BLOCK;
		}
	}
	
	private void Awake ()
	{
		if (resettable) {
			World.current.AddResettable(this);
		}
		if (tankTarget) {
			World.current.AddTankTarget(this);
		}
		
		mCollider = collider;

		ReloadClip();
	}
	
	private void ReloadClip ()
	{
		// Each quake clip gets its own layer above idle, so playing one overrides idle without
		// stopping it.
		clip["idle"].layer = 0;
		clip["quake1"].layer = 1;
		clip["quake2"].layer = 2;
		
		clip.Stop();
		clip["idle"].enabled = true;
		clip["idle"].weight = 1;
	}
	
	///////////////////////////////////////
	/// Explode
	
	private bool mExploded;

	/// <summary>
	/// Plays only the effects, with no mExploded guard and no spread to neighbours; Explode calls
	/// it once.
	/// </summary>
	public void ExplodeSelf ()
	{
		mCollider.enabled = false;
		
		sound.Play(explosionSound);
		
		int i = explodeEmitters.Length - 1;
		for (; i >= 0; i--) {
			ParticleEmitter emitter = explodeEmitters[i];
			emitter.Emit();
		}
		
		// Only the visual is hidden; the block's own object stays active until
		// StepExplodeNeighbour ends.
		SMMTools.SetActive(clip.gameObject, false);
	}
	
	public bool HasExploded ()
	{
		return mExploded;
	}

	public void Explode ()
	{
		if (mExploded) {
			return;
		}
		// The flag is set before neighbours are told, so a neighbour linking back returns at once.
		mExploded = true;

		ExplodeSelf();
		
		StartCoroutine(StepExplodeNeighbour());
	}
	
	IEnumerator StepExplodeNeighbour ()
	{
		// Neighbours go off 0.2 s later, so a line of n blocks takes about 0.2 * (n - 1) s to
		// reach its end.
		yield return new WaitForSeconds(0.2f);

		int i = neighbours.Length - 1;
		for (; i >= 0; i--) {
			BreakableBlock neighbour = neighbours[i];
			if (neighbour == null) {
				continue;
			}
			neighbour.Explode();
		}
		
		// The object is deactivated one second after the hit, after the sound and particles have
		// had time to play.
		yield return new WaitForSeconds(0.8f);

		sound.RemoveAllSources();
		
		SMMTools.SetActive(gameObject, false);
	}
	
	///////////////////////////////////////
	/// Quake
	
	public void QuakeSelf ()
	{
		clip.Play(Random.value < 0.5f ? "quake1" : "quake2");
	}
	
	public void Quake ()
	{
		Quake(Time.time);
	}
	
	public void Quake (float time)
	{
		// A time of 0 means now.
		if (time == 0) {
			time = Time.time;
		}
		
		// A whole chain shares one timestamp, and a block that already quaked at that time ignores
		// it. For example, A quakes B at t=5, B passes 5 back to A, and A stops because 5 >= 5.
		if (mLastQuakeTime >= time) {
			return;
		}
		mLastQuakeTime = time;

		QuakeSelf();
		
		StartCoroutine(StepQuakeNeighbour(time));
	}
	
	IEnumerator StepQuakeNeighbour (float time)
	{
		yield return new WaitForSeconds(0.1f);
		
		int i = neighbours.Length - 1;
		for (; i >= 0; i--) {
			BreakableBlock neighbour = neighbours[i];
			if (neighbour == null) {
				continue;
			}
			neighbour.Quake(time);
		}
	}
	
	///////////////////////////////////
	/// IResettable
	
	public void OnResetLevel ()
	{
		// Stops pending neighbour coroutines so that a restored block is not exploded or
		// deactivated by an older chain.
		StopAllCoroutines();
		
		mCollider.enabled = true;
		
		SMMTools.SetActive(clip.gameObject, true);
		SMMTools.SetActive(gameObject, true);
		
		ReloadClip();
		
		mExploded = false;
	}
	
	///////////////////
	/// OnHitXXX
	
	public override void OnHitRocket (Agent rocket, Vector3 hitPoint)
	{
		base.OnHitRocket(rocket, hitPoint);

		Explode();
	}
	
	/// <summary>
	/// Called when hit by tankie beam
	/// </summary>
	public override void OnHitTankieBeam (Agent sender)
	{
		base.OnHitTankieBeam(sender);
		
		Explode();
	}
	
	/// <summary>
	/// Called when hit by trooper bullet
	/// </summary>
	public override void OnHitTrooperBullet (Agent sender)
	{
		base.OnHitTrooperBullet(sender);

		Explode();
	}


	public override void OnHitDragolaWhip(Agent dragola)
	{
		base.OnHitDragolaWhip(dragola);
		
		Explode();
	}
	
	public override void OnHitDragolaScream(Agent dragola)
	{
		base.OnHitDragolaScream(dragola);
		
		Explode();
	}
	
	///////////////////
	/// ITankTarget
	
	
	public Agent GetTankTarget ()
	{
		// An exploded block returns null, so tanks get no target from it.
		if (HasExploded())
		{
			return null;
		}
		return this;
	}
	
	///////////////////////////////////
	/// TEST
	
	private void OnDrawGizmos() 
	{
		if (tankTarget) {
			Gizmos.DrawIcon(transform.position, "shootingrange");
		}
	}
	
	private void OnDrawGizmosSelected ()
	{
		Gizmos.color = Color.red;
		
		if (neighbours == null) {
			return;
		}
		Vector3 shift = transform.right * 0.1f;
		for (int i = neighbours.Length - 1; i >= 0; i--) 
		{
			BreakableBlock neighbour = neighbours[i];
			if (neighbour == null) {
				continue;
			}
			Vector3 p0 = transform.position;
			Vector3 p1 = neighbour.transform.position;
			Vector3 n = (p1 - p0).normalized;
			// Each link is drawn as two parallel lines offset by shift, trimmed at each end by a
			// quarter of that block's explosionRadius.
			Gizmos.DrawLine(p1 - n.normalized * neighbour.explosionRadius / 4 + shift, p0 + n.normalized * explosionRadius / 4 + shift);
			Gizmos.DrawLine(p1 - n.normalized * neighbour.explosionRadius / 4 - shift, p0 + n.normalized * explosionRadius / 4 - shift);
		}
	}
}
