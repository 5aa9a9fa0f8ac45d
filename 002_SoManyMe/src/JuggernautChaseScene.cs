/*
 * Runs a side-scrolling chase in which the juggernaut and the player's party are paced by a cursor
 * that moves right. Each frame, StepRun advances mCursor by chaseSpeed, clamped at the player
 * finish line, and moves center onto it for the camera to follow. It then eases the fargo run
 * speed and the juggernaut step speed so each one tracks its offset from the cursor. The loop ends
 * when the player reaches the finish line; the juggernaut stops separately at its own line. With
 * fightBack set, the juggernaut fires rockets on a timer until OnJuggernautHitRocket records a
 * hit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class JuggernautChaseScene : ChatScene, JuggernautDelegate {
	
	protected const int STATE_IDLE = 0;
	protected const int STATE_PLAYING = 1;
	protected const int STATE_CLEARED = 2;
	
	public Juggernaut juggernaut;
	public Transform startLine;
	public Transform bossFinishLine;
	public Transform playerFinishLine;
	private float mBossSpeed;
	private float mPlayerSpeed;
	public float chaseSpeed = 6;
	
	public float bossOffset;
	
	public float playerOffset = 3;
	public float playerFastSpeed = 6;
	public float playerNormalSpeed = 6;
	public float playerSlowSpeed = 6;
	public float bossFastSpeed = 12;
	public float bossNormalSpeed = 6;
	public float bossSlowSpeed = 4;
	public bool fightBack;
	public bool loseOnFlee;
	public float fightCooldownTime = 1.0f;
	public bool deathOnOffScreen = true;
	
	protected int mState;
	/// <summary>
	/// Chase pacing point. It starts at startLine, moves right at chaseSpeed and never passes
	/// playerFinishLine.
	/// </summary>
	protected Vector3 mCursor;

	public Room room;
	public Transform center;
	
	private float mFightTimer;
	protected bool mHit;

	public BossBooth bossBooth;
	public int startDamages;
	
	
	/// <summary>
	/// Waits first until a player exists, then until that player is more than 0.1 units right of
	/// where it was first seen. Frames with no player are simply skipped.
	/// </summary>
	protected IEnumerator StepWaitUntilPlayerMove() {
		while (true) {
			yield return null;
			Agent pp = World.current.player;
			if (pp != null) {
				break;
			}
		}
		float x = World.current.player.body.position.x + 0.1f;
		while (true) {
			yield return null;
			Agent pp = World.current.player;
			if (pp != null) {
				if (pp.body.position.x > x) {
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Every fargo gets the same run speed so the party keeps together.
	/// </summary>
	protected void SetPlayerSpeed(float speed) {
		List<Fargo> fargos = World.current.mFargos;
		for (int i=fargos.Count-1; i>=0; --i) {
			fargos[i].runSpeed = speed;
		}
	}
	
	public virtual void OnPlayerWinBombardScene() {
	}
	
	protected virtual IEnumerator StepRun() {
		mState = STATE_PLAYING;
		World.current.EnterRoom(room);
		
		juggernaut.StartManualControl();
		juggernaut.FaceRight();
		juggernaut.SetCollidersEnable(true);
		juggernaut.mode = Juggernaut.MODE_PERFORM;
		
		mCursor = startLine.position;
		center.position = startLine.position;
		mBossSpeed = bossNormalSpeed;
		mPlayerSpeed = playerNormalSpeed;
		bool playerIsRunning = true;
		bool bossIsRunning = true;
		mHit = false;
		mFightTimer = 0;
		if (fightBack) {
			juggernaut.SetBackCannon(true);
			juggernaut.SetDelegate(this);
		}
		
		if (bossBooth != null) {
			bossBooth.SetDamages(startDamages);
			bossBooth.ShowHealth();
		}
		
		Camcorder camera;
		for (;;) {
			camera = World.camera;
			camera.SetTarget(center);
			
			float dt = Time.deltaTime;
			mCursor.x += (chaseSpeed * dt);
			if (mCursor.x > playerFinishLine.position.x) {
				mCursor.x = playerFinishLine.position.x;
			}
			center.position = mCursor;
			
			Vector3 fp = World.current.fargo.body.position;
			// With deathOnOffScreen set, a fargo more than one unit left of the camera bounds x is
			// killed, so falling behind the scroll is fatal.
			if (deathOnOffScreen && fp.x < (World.camera.cameraBounds.x-1)) {
				World.current.fargo.OnDead();
			}
			
			if (playerIsRunning) {
				if (fp.x >= playerFinishLine.position.x) {
					playerIsRunning = false;
					// On reaching the line, run speed goes back to 6, and clearing playerIsRunning
					// ends the loop at the end of this frame.
					SetPlayerSpeed(6);
				} else {
					// dx is how far the player is ahead of its target point, mCursor.x +
					// playerOffset. At dx of 1 or more, speed eases toward playerSlowSpeed;
					// otherwise toward playerFastSpeed. For example, with the cursor at 10 and
					// offset 3, a player at 14.5 gives dx 1.5 and slows, while one at 12 gives dx
					// -1 and speeds up. At dt 0.02, 2 * dt closes 4% of the gap per frame.
					float dx = (fp.x - (mCursor.x + playerOffset));
					if (dx >= 1.0f) {
						mPlayerSpeed = Mathf.Lerp(mPlayerSpeed, playerSlowSpeed, 2 * dt);
					} else if (dx <= 1.0f) {
						mPlayerSpeed = Mathf.Lerp(mPlayerSpeed, playerFastSpeed, 2 * dt);
					} else {
						mPlayerSpeed = Mathf.Lerp(mPlayerSpeed, playerNormalSpeed, 0.5f * dt);
					}
					SetPlayerSpeed(mPlayerSpeed);
				}
			}
			
			if (bossIsRunning) {
				if (fightBack && !mHit) {
					mFightTimer += dt;
					// Subtracting the cooldown instead of zeroing keeps the fire rate even despite
					// uneven frames. For example, with cooldown 1, a timer of 1.03 fires and keeps
					// 0.03.
					if (mFightTimer > fightCooldownTime) {
						juggernaut.FireOneRocket();
						mFightTimer -= fightCooldownTime;
					}
				}
				
				juggernaut.cockpit.action = Agent.ACTION_WALK;
				juggernaut.cockpit.direction = Vector3.right;
				
				Vector3 bp = juggernaut.origin;
				// At its finish line the juggernaut is set idle and its mode set to none, so this
				// loop no longer steers it.
				if (bp.x >= bossFinishLine.position.x) {
					bossIsRunning = false;
					juggernaut.stepSpeed = 16;
					juggernaut.cockpit.action = Agent.ACTION_IDLE;
					juggernaut.cockpit.direction = Vector3.zero;
					juggernaut.mode = Juggernaut.MODE_NONE;
				} else {
					// Same tracking as for the player, using bossOffset. Catching up blends at 0.5
					// * dt, slower than the 2 * dt used for slowing down.
					float dx = (bp.x - (mCursor.x + bossOffset));
					if (dx >= 1.0f) {
						mBossSpeed = Mathf.Lerp(mBossSpeed, bossSlowSpeed, 2 * dt);
					} else if (dx <= 1.0f) {
						mBossSpeed = Mathf.Lerp(mBossSpeed, bossFastSpeed, 0.5f * dt);
					} else {
						mBossSpeed = Mathf.Lerp(mBossSpeed, bossNormalSpeed, 0.5f * dt);
					}
					juggernaut.stepSpeed = mBossSpeed;
				}
			}

			// Only the player's arrival ends the loop. If the juggernaut has not reached its line
			// by then, it keeps its last walk command and step speed.
			if (!playerIsRunning) {
				break;
			}
			yield return null;
		}
	}
	
	private void OnDrawGizmos() {
		Gizmos.color = Color.black;
		Gizmos.DrawWireSphere(mCursor, 3);
	}
	
	/// <summary>
	/// The first hit sets the displayed damage to 5 and disables the back cannon. The mHit flag
	/// also stops the fire timer in StepRun, and smoke marks the machine as damaged.
	/// </summary>
	public void OnJuggernautHitRocket(Juggernaut sender, Agent rocket, Vector3 hitPoint) {
		if (!mHit) {
			mHit = true;
			if (bossBooth != null) {
				bossBooth.SetDamages(5);
			}
			juggernaut.SetBackCannon(false);
			juggernaut.clip.CrossFade("hit", 0.2f);
			juggernaut.clip.CrossFadeQueued("idle");
			juggernaut.HighlightColor(Color.red, 2.4f);
			juggernaut.EmitSmoke(true);
		}
		rocket.Explode(hitPoint);
	}
}
