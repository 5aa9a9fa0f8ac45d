/*
 * Plays a scene in which Filo spots a seed and meets the Silly character. It runs only when the
 * story is not yet earned and the chapter's next character is Silly, unless debug is set. A helper
 * coroutine searches each frame for fargo 6 and takes manual control of it, while the main step
 * moves Filo along fixed points and waits on that result. Finishing and skipping both earn the
 * story.
 */
using UnityEngine;
using System.Collections;

public class SillyScene : ChatScene {
	public bool debug;

	public Transform focusTarget1;

	public Transform focusTarget2;

	// Filo
	public FiloVoice filoVoice;

	/// <summary>
	/// Written by StepFindFargo; the main step waits for it to be non-null before walking Filo on.
	/// </summary>
	Fargo mFindFargoResult;

	/// <summary>
	/// Retries every frame with no time limit until FindFargo returns a fargo, and only then takes
	/// manual control of it.
	/// </summary>
	IEnumerator StepFindFargo(int character) {
		while (true) {
			mFindFargoResult = World.current.FindFargo(character);
			if (mFindFargoResult != null) break;
			yield return null;
		}
		mFindFargoResult.StartManualControl();
	}

	public override IEnumerator StepPlay() {
		if (!debug) {
			if (SoManyMe.Preference.profile.HasEarnStory(SoManyMe.Story.SILLY)) {
				yield break;
			}
			if (SoManyMe.Preference.profile.GetNextChapterCharacter(World.current.chapterKey) != SoManyMe.Character.SILLY_ME) {
				yield break;
			}
		}
		ChatBooth chat = World.current.chat;
		yield return chat.BeginScene(this);
		ChatCharacter filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, ChatAnchor.BottomLeft);
		World.camera.FlyTo(focusTarget1, 2.0f);
		yield return new WaitForSeconds(0.5f);
		Fargo filo = World.current.FindFargo(SoManyMe.Character.FILO);
		World.current.ChangeFargoLeader(filo);
		yield return filoChat.Say(Localized.Text("Better grab that Seed."));
		yield return filoChat.Say(Localized.Text("I'm going to need all the help I can get."), filoVoice.regret);
		filoChat.HideCharacter();
		yield return new WaitForSeconds(0.5f);
		World.camera.FlyTo(focusTarget2, 2.0f);
		//
		StartCoroutine(StepFindFargo(6));
		filo.StartManualControl();
		// Fixed world points: Filo jumps to (30.5, 0.5), then to (33.5, 1.5), and later walks to x
		// 36.5.
		yield return filo.JumpTo(new Vector3(30.5f, 0.5f, 0));
		yield return filo.JumpTo(new Vector3(33.5f, 1.5f, 0));
		yield return new WaitForSeconds(0.2f);
		while (mFindFargoResult == null) {
			yield return null;
		}
		yield return filo.WalkTo(36.5f);
		yield return new WaitForSeconds(0.2f);
		filo.FaceLeft();
		yield return new WaitForSeconds(0.3f);
		// Waits for Silly to be available before looking it up, so silly and its chat character
		// are fetched after it has appeared.
		yield return World.current.WaitForFargo(SoManyMe.Character.SILLY_ME);
		Fargo silly = World.current.FindFargo(SoManyMe.Character.SILLY_ME);
		ChatCharacter sillyChat = chat.SpawnChatCharacter(SoManyMe.Character.SILLY_ME, ChatAnchor.BottomLeft);
		yield return sillyChat.Print(Localized.Text("Hyuk..."));
		yield return new WaitForSeconds(0.05f);
		yield return sillyChat.Print(Localized.Text("Hyuk... hyuk."));
		yield return new WaitForSeconds(0.05f);
		yield return sillyChat.Say(Localized.Text("Hyuk... hyuk.\nAhoy, Captain!"));
		yield return sillyChat.Say(Localized.Text("Brrrttt. Hyuk."));
		// Only the balloon is hidden, so Silly stays on screen while Filo's first reply appears;
		// the character is hidden after that line.
		sillyChat.HideChatBalloon();
		//
		filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, ChatAnchor.BottomRight);
		yield return filoChat.Say(Localized.Text("You too, huh?"), filoVoice.mischief);
		sillyChat.HideCharacter();
		yield return filoChat.Say(Localized.Text("They sure don't make Me like they used to."));
		yield return filoChat.Say(Localized.Text("I never thought I'd say this, but I really miss those guys."), filoVoice.regret2);
		yield return filoChat.HideCharacter();
		filo.FaceRight();
		// Silly walks to Filo's x position at this moment, before controls are restored.
		yield return silly.WalkTo(filo.transform.position.x);
		World.current.RestoreFargoControls();
		yield return chat.EndScene();
		World.camera.Resume();
		SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.SILLY);
		SoManyMe.Preference.profile.Commit();
	}
	
	/// <summary>
	/// Ends the chat and resumes the camera directly, then still earns the story, so StepPlay
	/// returns at once on later visits.
	/// </summary>
	public override void OnSkipScene () {
		StopAllCoroutines();
		base.OnSkipScene();
		World.camera.Resume();
		World.current.chat.EndScene();
		World.current.RestoreFargoControls();
		SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.SILLY);
		SoManyMe.Preference.profile.Commit();
	}
}
