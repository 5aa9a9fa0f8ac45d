/*
 * Replays a scripted jump on the world's player each time the level resets: it registers itself as
 * resettable, and each reset stops the running coroutine and starts a new one. Each run jumps
 * toward target, casts a stone, logs the squared distance to the first stone, then resets the
 * level, either at once or after jumping back to the spawn point and jumping again.
 */
using UnityEngine;
using System.Collections;

public class TestMagnetJump : MonoBehaviour, IResettable
{
	public Transform target;
	public bool rejump;

	private Fargo fargo
	{
		get
		{
			return World.current.fargo;
		}
	}

	// --------------------------------------------------------------
	private void Start()
	{
		World.current.AddResettable(this);
		StartCoroutine( StepPlay() );
	}

	// --------------------------------------------------------------
	public void OnResetLevel()
	{
		StopAllCoroutines();
		StartCoroutine( StepPlay() );
	}

	// --------------------------------------------------------------
	private IEnumerator StepPlay()
	{
		yield return new WaitForSeconds(1.0f);

		var spawnPoint = fargo.body.position;

		fargo.StartManualControl();

		fargo.JumpTo(target.position);
		yield return new WaitForSeconds(0.8f);

		fargo.StopManualControl();

		World.current.CastStone();
		// CastStone must leave at least one stone in the list for index 0.
		var stone = World.current.mStones[0];
		Debug.Log("distance: " + (fargo.center.position - stone.body.position).sqrMagnitude);

		yield return new WaitForSeconds(1.0f);

		if (!rejump)
		{
			World.current.ResetLevel();
			yield break;
		}

		yield return new WaitForSeconds(1.5f);

		// go back origin and rejump
		fargo.StartManualControl();
		yield return fargo.JumpTo(spawnPoint);

		fargo.JumpTo(target.position);
		yield return new WaitForSeconds(1.0f);
		World.current.ResetLevel();
	}
}
