using System.Collections;
using UnityEngine;

public class WormTrainScene : ChatScene
{
	public bool debug = false;
	public Transform focus;
	
	public FiloVoice filoVoice;
	
	public override IEnumerator StepPlay()
	{
		if (!debug && SoManyMe.Preference.profile.HasEarnStory(Preference.Profile.STORY_DIREWORM))
		{
			yield break;
		}

		ChatBooth chat = World.current.chat;
		Camcorder camera = World.camera;
		
		yield return chat.BeginScene(this);
		
		// The flight is not awaited, so the dialogue starts while the camera is moving.
		camera.FlyTo(focus, 2.0f);
		
		Fargo filo = World.current.FindFargo(ChatInfo.CHARACTER_FILO);
		
		ChatCharacter filoChat = chat.SpawnChatCharacter(ChatInfo.CHARACTER_FILO, ChatAnchor.BottomLeft);
		
		yield return filoChat.Say(Localized.Text("Ahhh.. that [cyan]worm[-] again."));
		yield return filoChat.Say(Localized.Text("That thing is everywhere!"), filoVoice.mischief);
		yield return filoChat.HideCharacter();
		
		camera.Resume();
		
		yield return chat.EndScene();
		
		// Recorded only when the scene finishes; a skip records it through OnSkipScene.
		SoManyMe.Preference.profile.EarnStory(Preference.Profile.STORY_DIREWORM);
		SoManyMe.Preference.profile.Commit();
	}
	
	public override void OnSkipScene()
	{
		StopAllCoroutines();
		base.OnSkipScene();
		
		World.current.RestoreFargoControls();
		World.camera.Resume();
		
		SoManyMe.Preference.profile.EarnStory(Preference.Profile.STORY_DIREWORM);
		SoManyMe.Preference.profile.Commit();
	}
}
