/*
 * Plays Filo's two lines about the worm once while the camera flies to focus, then earns WORM_2;
 * debug replays it regardless. OnSkipScene stops the dialogue, gives back controls and camera, and
 * earns the story just as finishing it would.
 */
using System.Collections;
using UnityEngine;

public class WormTrainScene : ChatScene
{
	public bool debug = false;
	public Transform focus;
	
	public FiloVoice filoVoice;
	
	public override IEnumerator StepPlay()
	{
		if (!debug && SoManyMe.Preference.profile.HasEarnStory(SoManyMe.Story.WORM_2))
		{
			yield break;
		}

		ChatBooth chat = World.current.chat;
		Camcorder camera = World.camera;
		
		yield return chat.BeginScene(this);
		
		// The 2 second camera flight starts only after BeginScene has finished.
		camera.FlyTo(focus, 2.0f);
		
		Fargo filo = World.current.FindFargo(SoManyMe.Character.FILO);
		
		ChatCharacter filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, ChatAnchor.BottomLeft);
		
		yield return filoChat.Say(Localized.Text("Ahhh.. that [cyan]worm[-] again."));
		yield return filoChat.Say(Localized.Text("That thing is everywhere!"), filoVoice.mischief);
		yield return filoChat.HideCharacter();
		
		// The camera is resumed before the chat closes.
		camera.Resume();
		
		yield return chat.EndScene();
		
		SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.WORM_2);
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
		
		SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.WORM_2);
		SoManyMe.Preference.profile.Commit();
	}
}
