using UnityEngine;
using System.Collections;
using SoManyMe;

public class BouncingShroomScene : ChatScene
{
	// set "debug" to true if you want the scene to play regardless if you already did it before.
	public	bool		debug;
	public	Transform	shroomTarget;
	public	Transform	walkTarget;
	public	Transform	focusTarget;
	public	FiloVoice	filoVoice;
	public	BrainyVoice	brainyVoice;

	public override IEnumerator StepPlay()
	{
		// skip this scene if you already earned it.
		if (debug == false && Preference.profile.HasEarnStory(Story.BOUNCING_SHROOM))
		{
			yield break;
		}
		ChatBooth chat = World.current.chat;
		Camcorder camera = World.camera;

		yield return chat.BeginScene(this);

		camera.FlyTo(focusTarget, 3f);
		yield return new WaitForSeconds(1.5f);
		Fargo filo = World.current.FindFargo(SoManyMe.Character.FILO);
		World.current.ChangeFargoLeader(filo);

		// filo comments on the food she is looking at
		ChatCharacter filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, ChatAnchor.BottomLeft);
		yield return filoChat.Say(Localized.Text("Mmmm... that looks delish!"), filoVoice.happy);
		filoChat.HideCharacter();

		// pause for a second before starting to move characters around, allows player to process comments before starting a new action
		yield return new WaitForSeconds(1f);

		// The camera follows play again while Filo walks to the mushroom.
		camera.Resume();

		// have the filo walk toward the mushroom, make a surprised noise
		yield return filo.WalkTo(shroomTarget.position.x);

		// The surprised voice and exclamation play on arrival, presumably as the mushroom bounces
		// Filo.
		World.current.PlayVoice(filoVoice.surprised);
		World.current.SpawnEmoticon(Family.EMOTICON_PANIC, filo, Vector3.up, 1f);
		
		// Pause for effect
		yield return new WaitForSeconds(2f);

		// have the filo walk away from the mushroom
		filo.StartManualControl();
		yield return filo.WalkTo(walkTarget.position.x);
		yield return filoChat.Say(Localized.Text("Okay, I did NOT see that coming.."));
		filoChat.HideCharacter();
		camera.FlyTo(focusTarget, 3f);
		yield return new WaitForSeconds(1f);

		// have the Brainy character comment about how bouncy the mushroom is
		ChatCharacter brainyChat = chat.SpawnChatCharacter(SoManyMe.Character.BRAINY_ME, ChatAnchor.BottomRight);
		yield return brainyChat.Say(Localized.Text("It appears that [cyan]tiny mushroom[-] has astounding elastic properties."), brainyVoice.surprised);
		yield return brainyChat.Say(Localized.Text("That could come in handy later..."));
		yield return brainyChat.HideCharacter();

		camera.Resume();

		yield return chat.EndScene();

		// Commit this scene to the profile manager, this will signal that it won't play next time the character visits this world
		Preference.profile.EarnStory(Story.BOUNCING_SHROOM);
		Preference.profile.Commit();
		
		// Resumed again after EndScene in case the chat closing changed the camera.
		World.camera.Resume();
		World.current.RestoreFargoControls();
	}


	public override void OnSkipScene()
	{
		StopAllCoroutines();

		base.OnSkipScene();
		World.camera.Resume();
		World.current.RestoreFargoControls();
		Preference.profile.EarnStory(Story.BOUNCING_SHROOM);
		Preference.profile.Commit();
	}
}
