/*
 * Skill jelly. Awake turns the skill enum into jellySkill and configures animation layers, and
 * Start loads the agent id matching that skill. While not consumed, trigger enter and stay both
 * hand the jelly to World. AcquireJelly marks it consumed and plays the consume clip. RestoreJelly
 * clears the flag and plays the restore clip two frames later.
 */
using UnityEngine;
using System.Collections;

public class Jelly : MonoBehaviour
{
	public enum Skill
	{
		Spring,
		Moon,
		Balloon
	}
	
	public Animation clip;

	public Jelly.Skill skill;

	[HideInInspector] public int jellySkill;

	public SFXSet sound;
	public SFX pickupSound;

	bool mConsumed;

	void Awake()
	{
		switch (skill) {
		case Skill.Spring:
			jellySkill = 1;
			break;
		case Skill.Moon:
			jellySkill = 2;
			break;
		case Skill.Balloon:
			jellySkill = 3;
			break;
		default:
			break;
		}

		// Idle loops on layer 1, while consume and restore share layer 2 so they override idle.
		// ClampForever holds the consumed pose.
		clip["jelly-idle"].layer = 1;
		clip["jelly-idle"].wrapMode = WrapMode.Loop;
		clip["jelly-consume"].layer = 2;
		clip["jelly-consume"].wrapMode = WrapMode.ClampForever;
		clip["jelly-restore"].layer = 2;
		clip["jelly-restore"].wrapMode = WrapMode.Once;

		clip.Stop();
		clip["jelly-idle"].enabled = true;
	}

	void Start()
	{
		int id = 0;
		switch (skill) {
		case Skill.Spring:
			id = 12;
			break;
		case Skill.Moon:
			id = 13;
			break;
		case Skill.Balloon:
			id = 14;
			break;
		default:
			break;
		}

		World.current.LoadAgent(id);
	}

	void OnTriggerEnter(Collider collider)
	{
		if (mConsumed) {
			return;
		}

		World.current.OnFargoTouchJelly(this);
	}

	/// <summary>
	/// World is notified on every physics step of overlap until the jelly is consumed.
	/// </summary>
	void OnTriggerStay(Collider collider)
	{
		if (mConsumed) {
			return;
		}

		World.current.OnFargoTouchJelly(this);
	}

	public void AcquireJelly()
	{
		// Sound is skipped while the level is resetting.
		if (!World.current.isResettingLevel) {
			sound.Play(pickupSound);
			sound.RemoveAllSources(2.0f);
		}

		mConsumed = true;
		clip.CrossFade("jelly-consume");
	}

	public void RestoreJelly()
	{
		mConsumed = false;
		StartCoroutine(StepRestoreJelly());
	}

	IEnumerator StepRestoreJelly()
	{
		// After two frames, the restore clip plays only if the jelly was not consumed again in
		// between.
		yield return null;
		yield return null;
		if (!mConsumed) {
			clip.CrossFade("jelly-restore");
		}
	}
}
