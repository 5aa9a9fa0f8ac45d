using UnityEngine;
using System.Collections;

/// <summary>
/// Boss plant of the Flora cave. Play starts its attack: every attackInterval seconds it plays its
/// attack clip and fires the next of its rocket turrets, in turn, while it is active.
/// </summary>
public class Doombloom : MonoBehaviour
{
	public Animation clip;
	public RocketTurret[] turrets;
	public float attackInterval = 2f;
	public SFXSet sound;
	public SFX roarSound;

	private int mNextTurret;

	/// <summary>
	/// Playing again restarts the attack cycle from the first turret.
	/// </summary>
	public void Play()
	{
		StopAllCoroutines();
		mNextTurret = 0;
		if (sound != null && roarSound != null)
		{
			sound.Play(roarSound);
		}
		StartCoroutine(StepAttack());
	}

	IEnumerator StepAttack()
	{
		while (true)
		{
			yield return new WaitForSeconds(attackInterval);

			if (turrets == null || turrets.Length == 0)
				continue;

			if (clip != null)
			{
				clip.Stop();
				clip.Play();
			}

			turrets[mNextTurret].Fire();
			mNextTurret = (mNextTurret + 1) % turrets.Length;
		}
	}
}
