/*
 * Reveals the bomber transformer at home as a short scene: the transformer is hidden, the camera
 * flies to focus, and a firework and smoke burst 2 above it as it reappears. HOME_BOMBER is
 * committed at the end; the debug field is read only by Home.Start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SoManyMe;

public class HomeBomberScene : ChatScene {
	public bool debug;
	public Transform focus;
	public GameObject transformer;
	public SFX appearSound1;

	public SFXSet sound;

	public override IEnumerator StepPlay () {
		ChatBooth chat = World.current.chat;
		yield return chat.BeginShortScene();
		SMMTools.SetActive(transformer, false);
		yield return new WaitForSeconds(1f);
		World.camera.FlyTo(focus, 3f);
		yield return new WaitForSeconds(2f);
		Vector3 p = transformer.transform.position;
		World.current.SpawnAgent(Family.FX_FIREWORK, p + 2 * Vector3.up, Quaternion.identity);
		World.current.SpawnAgent(Family.FX_SMOKE_BOMB, p + 2 * Vector3.up, Quaternion.identity);
		sound.Play(appearSound1);
		SMMTools.SetActive(transformer, true);
		yield return new WaitForSeconds(2f);
		Preference.profile.EarnStory(Story.HOME_BOMBER);
		Preference.profile.Commit();
		yield return chat.EndShortScene();
	}
}
