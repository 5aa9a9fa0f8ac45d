/*
 * Plays a one-time scene in which Filo remarks on a crystal and walks to it. Afterwards the
 * crystal goes into the inventory, the story is earned and the artifact is shown. Once the story
 * is earned, Awake hides the item and StepPlay returns at once, unless debug is set.
 */
using UnityEngine;
using System.Collections;

public class QuarkCrystalScene : ChatScene {
	public bool debug;

	public Transform focusTarget;

	public PickupItem egg;
	
	// Filo
	public FiloVoice filoVoice;

	void Awake() {
		if (!debug && SoManyMe.Preference.profile.HasEarnStory(SoManyMe.Story.QUARK_CRYSTAL)) {
			SMMTools.SetActive(egg.gameObject, false);
			return;
		}
	}

	public override IEnumerator StepPlay() {
		if (!debug && SoManyMe.Preference.profile.HasEarnStory(SoManyMe.Story.QUARK_CRYSTAL)) {
			yield break;
		}
		ChatBooth chat = World.current.chat;
		// The camera starts flying before BeginScene is awaited, so the two overlap.
		World.camera.FlyTo(focusTarget, 0.5f);
		yield return chat.BeginScene(this);
		Fargo filo = World.current.FindFargo(SoManyMe.Character.FILO);
		World.current.ChangeFargoLeader(filo);
		ChatCharacter filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, ChatAnchor.BottomLeft);
		yield return filoChat.Say(Localized.Text("Nice crystal, it will look perfect on that huge clock in the ruin."), filoVoice.hello);
		yield return filoChat.HideCharacter();
		filo.StartManualControl();
		yield return filo.WalkTo(egg.transform.position.x);
		World.camera.Resume();
		yield return chat.EndScene();
		SoManyMe.Preference.profile.SetArtifactStatus(SoManyMe.Artifact.QUARK_CRYSTAL, SoManyMe.Artifact.IN_INVENTORY);
		SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.QUARK_CRYSTAL);
		SoManyMe.Preference.profile.Commit();
		World.current.gui.ShowArtifact(SoManyMe.Artifact.QUARK_CRYSTAL);
	}
	
	/// <summary>
	/// Picks the item up directly and applies the same profile changes and artifact display as a
	/// full play. It also resumes the camera and restores fargo controls.
	/// </summary>
	public override void OnSkipScene () {
		StopAllCoroutines();
		base.OnSkipScene();
		egg.Pickup();
		World.camera.Resume();
		World.current.RestoreFargoControls();
		SoManyMe.Preference.profile.SetArtifactStatus(SoManyMe.Artifact.QUARK_CRYSTAL, SoManyMe.Artifact.IN_INVENTORY);
		SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.QUARK_CRYSTAL);
		SoManyMe.Preference.profile.Commit();
		World.current.gui.ShowArtifact(SoManyMe.Artifact.QUARK_CRYSTAL);
	}
}
