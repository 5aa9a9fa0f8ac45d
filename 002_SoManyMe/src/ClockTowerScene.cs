/*
 * Plays the one-time clock tower unlock as a short scene. It relocks the gate, flies the camera
 * over and shakes it with a quake sound, then switches to the unlock sound, starts the ambient,
 * fires a firework 5 above the body and unlocks the gate. UNLOCK_CLOCK_TOWER is committed after a
 * 5 s hold, and debug lets the scene replay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SoManyMe;

public class ClockTowerScene : ChatScene {
	public bool debug;
	public Transform focus;
	public ClockTower clockTower;
	public SFX quakeSound;
	public SFX clockUnlockSound;

	public SFXSet sound;
	
	public override IEnumerator StepPlay () {
		if (!debug && Preference.profile.HasEarnStory(Story.UNLOCK_CLOCK_TOWER)) {
			yield break;
		}
		ChatBooth chat = World.current.chat;
		yield return chat.BeginShortScene();
		clockTower.LockGate();
		yield return new WaitForSeconds(1f);
		World.camera.FlyTo(focus, 3f);
		yield return new WaitForSeconds(1f);
		World.camera.Quake(1f, 1.5f);
		sound.Play(quakeSound);
		yield return new WaitForSeconds(1f);
		Vector3 p = clockTower.body.position;
		p.y += 5f;
		sound.Stop(quakeSound);
		sound.Play(clockUnlockSound);
		clockTower.PlayAmbient();
		World.current.SpawnAgent(Family.FX_FIREWORK, p, Quaternion.identity);
		clockTower.UnlockGate();
		yield return new WaitForSeconds(5f);
		World.camera.Resume();
		Preference.profile.EarnStory(Story.UNLOCK_CLOCK_TOWER);
		Preference.profile.Commit();
		yield return chat.EndShortScene();
	}
}
