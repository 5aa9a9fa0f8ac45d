/*
 * Plays a one-time dialogue in which Filo comments on a Fume-Bloom, then earns and saves the
 * FAMEBLOOM story. The earned check sits inside StepPlay, so an earned scene exits before the chat
 * opens unless debug is set. OnSkipScene stops the coroutine, hands back controls and camera, and
 * earns the story just as the normal path does.
 */
using System.Collections;
using UnityEngine;

public class FamebloomScene : ChatScene
{
	public bool debug = false;
	public Transform focusTarget;
	
	public FiloVoice filoVoice;
	
	public override IEnumerator StepPlay()
	{
		
		if (!debug && SoManyMe.Preference.profile.HasEarnStory(SoManyMe.Story.FAMEBLOOM))
		{
			yield break;
		}

		ChatBooth chat = World.current.chat;
		yield return chat.BeginScene(this);
		
		Fargo filo = World.current.FindFargo(SoManyMe.Character.FILO);
		
		ChatCharacter filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, ChatAnchor.BottomLeft);
		
		Camcorder camera = World.camera;
		// The 1.5 second camera flight starts after the chat has opened and runs while the first
		// line is spoken.
		camera.FlyTo(focusTarget, 1.5f);
		
		yield return filoChat.Say(Localized.Text("That Fume-Bloom has a SUN GLASS!"), filoVoice.happy);
		yield return filoChat.Say(Localized.Text("I'm afraid moonlight won't effect it."));
		yield return filoChat.HideCharacter();
		
		camera.Resume();
		
		yield return chat.EndScene();
		
		SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.FAMEBLOOM);
		SoManyMe.Preference.profile.Commit();
	}
	
	public override void OnSkipScene()
	{
		StopAllCoroutines();
		base.OnSkipScene();
		
		// The stopped StepPlay never reaches its own camera.Resume, so controls and camera are
		// restored here.
		World.current.RestoreFargoControls();
		World.camera.Resume();
		
		SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.FAMEBLOOM);
		SoManyMe.Preference.profile.Commit();
	}
}
