/*
 * Block in the juggernaut battle. Rocket hits go to the battle scene: crates always, other rockets
 * only when breakable is set. Explode runs once: it hides the chassis, disables its collider and
 * spawns a rock-bomb effect. FallDown waits, drops the chassis under gravity from the local
 * spawnPoint to the local origin, plays the audio, then calls Restore.
 */
using UnityEngine;
using System.Collections;

public class JuggernautBreakableBlock : Agent
{
	public int index;
	public bool breakable;
	public Vector3 spawnPoint;
	public Transform chassis;
	public Collider chassisCollider;
	public JuggernautBattleScene battleScene;
	/// <summary>
	/// Blocks a second Explode, lets FallDown proceed, and is cleared by Restore.
	/// </summary>
	public bool hasExploded;

	public override void OnHitRocket(Agent rocket, Vector3 hitPoint)
	{
		base.OnHitRocket(rocket, hitPoint);
		if (battleScene != null) {
			if (rocket.family == Family.JUGGERNAUT_CRATE) {
				battleScene.OnCrateHitJuggernautBlock(this, hitPoint);
			} else if (breakable) {
				battleScene.OnBulletHitJuggernautBlock(this, hitPoint);
			}
		}
	}

	public void Restore()
	{
		if (chassis != null) {
			SMMTools.SetActive(chassis.gameObject, true);
			chassis.localPosition = Vector3.zero;
			chassisCollider.enabled = true;
		}
		hasExploded = false;
	}

	public void Explode()
	{
		if (!breakable) return;
		if (hasExploded) return;

		hasExploded = true;

		if (chassis != null) {
			SMMTools.SetActive(chassis.gameObject, false);
			chassisCollider.enabled = false;
		}
		World.current.SpawnAgent(Family.FX_ROCK_BOMB, body.position, Quaternion.identity);
	}

	public Coroutine FallDown(float delay)
	{
		return StartCoroutine(StepFallDown(delay));
	}

	IEnumerator StepFallDown(float delay)
	{
		// Blocks that have not exploded, or have no chassis, end here without any restore.
		if (!hasExploded) yield break;
		if (chassis == null) yield break;

		yield return new WaitForSeconds(delay);

		// fall down again
		Vector3 start = spawnPoint;
		Vector3 velocity = Vector3.zero, gravity = new Vector3(0.0f, -30.0f, 0.0f);

		SMMTools.SetActive(chassis.gameObject, true);
		chassis.localPosition = spawnPoint;
		Vector3 newPos = spawnPoint;
		while (true) {
			float dt = Time.deltaTime;
			// Velocity is updated before position. Example: spawnPoint y = 5 takes about
			// sqrt(2*5/30) ≈ 0.58 s to pass below 0.
			velocity += gravity * dt;
			newPos += velocity * dt;

			if (newPos.y < 0.0f) {
				// An overshoot snaps the whole local position to zero, not only y.
				newPos = Vector3.zero;
				chassis.localPosition = newPos;
				break;
			}

			chassis.localPosition = newPos;

			yield return null;
		}

		// Volume is scaled by the audio pool's global factor.
		audio.volume = 0.43f * World.current.audioPool.volumeFactor;
		audio.Play();

		Restore();
	}

	void OnDrawGizmosSelected()
	{
		Gizmos.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);

		// spawnPoint is drawn as an offset from the block's world position.
		Gizmos.DrawWireCube(transform.position + spawnPoint, Vector3.one);
		Gizmos.DrawLine(transform.position + spawnPoint, transform.position);
	}
	
}
