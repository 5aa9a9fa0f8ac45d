/*
 * Runs a boss phase in which the juggernaut keeps relocating and firing rocket bursts until it has
 * taken enough hits. StepRun switches the juggernaut to physics mode, registers this object as its
 * delegate, and loops rounds of moving then shooting. OnJuggernautHitRocket is called through that
 * delegate. It counts damage and raises mHit, which cuts the current burst short and lets the loop
 * check mDamages against endDamages. When that limit is reached, any remaining rockets are
 * exploded and the lock area is released.
 */
using UnityEngine;
using System.Collections;

public class JuggernautBombardScene : ChatScene, JuggernautDelegate {
	
	protected const int STATE_IDLE = 0;
	protected const int STATE_PLAYING = 1;
	protected const int STATE_CLEARED = 2;
	
	public Juggernaut juggernaut;
	protected int mState;

	public int minBullets = 1;
	public int maxBullets = 3;

	public Room room;

	public GameObject lockArea;

	public float cooldownTime;
	public JuggernautJumpPoint[] locations;
	
	public BossBooth bossBooth;
	public int startDamages;
	public int endDamages = 2;

	/// <summary>
	/// Index of the jump point used last, so the next move picks a different one; StepRun resets it
	/// to 0.
	/// </summary>
	protected int mLastLocationChoice;
	private int mDamages;
	private bool mHit;

	/// <summary>
	/// With more than one point, it keeps drawing until it gets an index different from the last.
	/// For example, with 3 points and last choice 0, Random.Range(0, 3) repeats until it returns 1
	/// or 2. With one point it always uses locations[0], so the array needs at least one entry.
	/// </summary>
	private IEnumerator StepMoveAround() {
		int totalLocations = locations.Length;
		JuggernautJumpPoint point;
		if (totalLocations > 1) {
			while (true) {
				int choice = Random.Range(0, totalLocations);
				if (mLastLocationChoice != choice) {
					mLastLocationChoice = choice;
					point = locations[mLastLocationChoice];
					break;
				}
			}
		} else {
			point = locations[0];
		}
		
		// A point whose right foot has z equal to -1 is reached by walking back to the left foot's
		// x instead of jumping.
		if (point.rightFoot.z == -1) {
			yield return juggernaut.WalkBackTo(point.leftFoot.x);
		} else {
			yield return juggernaut.JumpTo(point);
			Agent player = World.current.player;
			if (player != null) {
				yield return new WaitForSeconds(0.2f);
				juggernaut.FaceTo(player.origin);
				yield return null;
			}
		}
	}
	
	private IEnumerator StepRowShoot() {
		// The integer Random.Range excludes its upper bound, hence the +1: with minBullets 1 and
		// maxBullets 3, a burst has 1 to 3 rockets.
		int total = Random.Range(minBullets, maxBullets+1);
		for (int i=total; i>0; --i) {
			if (mHit) {
				break;
			}
			juggernaut.FireOneRocket();
			yield return new WaitForSeconds(cooldownTime);
		}
	}

	protected IEnumerator StepRun() {
		bossBooth.ShowHealth();
		
		mLastLocationChoice = 0;

		World.current.RestoreFargoControls();
		mState = STATE_PLAYING;
		juggernaut.mode = Juggernaut.MODE_PHYSICS;
		juggernaut.SetDelegate(this);
		juggernaut.SetCollidersEnable(true);
		mDamages = startDamages;
		bossBooth.SetDamages(mDamages);
		World.current.EnterRoom(room);
		SMMTools.SetActive(lockArea, true);
		
		for (;;) {
			mHit = false;
			yield return StartCoroutine(StepMoveAround());
			yield return StartCoroutine(StepRowShoot());
			yield return new WaitForSeconds(0.5f);
			if (mHit) {
				mHit = false;
				yield return new WaitForSeconds(0.5f);
				// Damage is compared only after a round in which a hit landed. With startDamages 0
				// and endDamages 2, the fight ends after the round of the second hit.
				if (mDamages >= endDamages) {
					break;
				}
			}
		}

		JuggernautRocket[] rockets = FindObjectsOfType(typeof(JuggernautRocket)) as JuggernautRocket[];
		for (int i=rockets.Length-1; i>=0; --i) {
			rockets[i].Explode();
		}
		SMMTools.SetActive(lockArea, false);
	}
	
	/// <summary>
	/// mHit lets only the first rocket hit in a round count as damage. Later hits in the same round
	/// still explode their rocket at hitPoint.
	/// </summary>
	public void OnJuggernautHitRocket(Juggernaut sender, Agent rocket, Vector3 hitPoint) {
		if (!mHit) {
			mHit = true;
			++mDamages;
			bossBooth.SetDamages(mDamages);
			juggernaut.clip.CrossFade("hit", 0.2f);
			juggernaut.clip.CrossFadeQueued("idle");
			juggernaut.HighlightColor(Color.red, 2.4f);
		}
		rocket.Explode(hitPoint);
	}
}
