/*
 * Introduces the GENERI_ME character once. It runs only when the profile reports that character as
 * next for the current chapter and the GENERI story is unearned. StepPlay makes Filo the leader
 * and moves it up to a ledge, while StepFindFargo runs in parallel and polls until the GENERI_ME
 * fargo exists. The dialogue then waits on mFindFargoResult, the new character jumps to Filo's
 * ledge, controls are restored and the story is earned.
 */
using System.Collections;
using UnityEngine;

public class GeneriScene : ChatScene
{
	public Transform focusTarget;
	
	/// <summary>
	/// Set by StepFindFargo once the searched character exists and null until then; StepPlay polls
	/// it before using the new character.
	/// </summary>
	Fargo mFindFargoResult;
	
	public FiloVoice filoVoice;
	
	/// <summary>
	/// Calls FindFargo once per frame with no timeout, so it runs until the character appears or
	/// the coroutine is stopped; the found fargo is then put under manual control.
	/// </summary>
	IEnumerator StepFindFargo(int character)
	{
		while (true)
		{
			mFindFargoResult = World.current.FindFargo(character);
			if (mFindFargoResult != null)
				break;
			yield return null;
		}
		mFindFargoResult.StartManualControl();
	}
	
	public override IEnumerator StepPlay()
	{
		if (SoManyMe.Preference.profile.HasEarnStory(SoManyMe.Story.GENERI))
		{
			yield break;
		}

		// Exits unless GENERI_ME is the character this chapter gives out next.
		if (SoManyMe.Preference.profile.GetNextChapterCharacter(World.current.chapterKey) != SoManyMe.Character.GENERI_ME)
		{
			yield break;
		}
		
		ChatBooth chat = World.current.chat;
		yield return chat.BeginScene(this);
		
		Camcorder camera = World.camera;
		
		Fargo filo = World.current.FindFargo(SoManyMe.Character.FILO);
		World.current.ChangeFargoLeader(filo);

		camera.FlyTo(focusTarget, 1.0f);

		// Started without yielding, so the search runs alongside Filo's walk and jumps.
		StartCoroutine(StepFindFargo(SoManyMe.Character.GENERI_ME));
		
		yield return new WaitForSeconds(0.5f);
		
		// Filo walks to x 21, jumps to (24.5, 5.5) and then to (27.5, 6.5) with 0.2 second pauses,
		// and finally turns left.
		yield return filo.WalkTo(21.0f);
		yield return filo.JumpTo(new Vector3(24.5f, 5.5f, 0.0f));
		yield return new WaitForSeconds(0.2f);
		yield return filo.JumpTo(new Vector3(27.5f, 6.5f, 0.0f));
		yield return new WaitForSeconds(0.2f);
		filo.FaceLeft();
		yield return new WaitForSeconds(0.3f);
		
		ChatCharacter filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, ChatAnchor.BottomRight);
		yield return filoChat.Say(Localized.Text("You're not Brainy! Or anyone else I know, for that matter."), filoVoice.mischief);
		// HideCharacter is not awaited here, so the next speaker comes up without waiting for the
		// hide to finish.
		filoChat.HideCharacter();

		// Covers the case where the search has not found the character by the time Filo's first
		// line ends.
		while (mFindFargoResult == null)
		{
			yield return null;
		}
		
		Fargo generi = mFindFargoResult;
		
		ChatCharacter generiChat = chat.SpawnChatCharacter(SoManyMe.Character.GENERI_ME, ChatAnchor.BottomLeft);
		yield return generiChat.Say(Localized.Text("Tee hee hee..."));
		generiChat.HideCharacter();
		
		yield return filoChat.Say(Localized.Text("This is serious! Don't make me regret cracking open that Seed."));
		filoChat.HideCharacter();
		
		yield return generiChat.Say(Localized.Text("Hee hee... heeeeeeeeeee."));
		
		yield return filoChat.Say(Localized.Text("Sigh... I think your Seed was a little overripe. Well, come on. We have work to do."), filoVoice.regret2);
		filoChat.HideCharacter();

		generiChat.HideCharacter();
		
		// The new character jumps to the same point (27.5, 6.5) Filo reached, then turns toward x
		// 30 on its right.
		yield return generi.JumpTo(new Vector3(27.5f, 6.5f, 0.0f));
		generi.FaceTo(new Vector3(30.0f, 0.0f, 0.0f));
		
		camera.Resume();
		
		yield return chat.EndScene();
		
		World.current.RestoreFargoControls();
		
		SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.GENERI);
		SoManyMe.Preference.profile.Commit();
	}

	public override void OnSkipScene()
	{
		StopAllCoroutines();
		base.OnSkipScene();
		
		World.current.RestoreFargoControls();

		World.camera.Resume();
		World.current.RestoreFargoControls();

		SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.GENERI);
		SoManyMe.Preference.profile.Commit();
	}
}
