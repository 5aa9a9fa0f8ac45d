/*
 * Shows the moon the first time this scene plays. StepPlay activates the moon object, plays
 * moonSound and flies the camera to focusTarget before Filo's lines, then earns MOONLIGHT. Awake
 * activates the moon straight away when that story is already earned, so later visits show it
 * without the cutscene. Skipping also earns the story.
 */
using System.Collections;
using UnityEngine;

public class MoonScene : ChatScene
{
	public bool debug = false;
	public GameObject moon;
	public Transform focusTarget;
	public AudioClip moonSound;

	public FiloVoice filoVoice;
	
	void Awake()
	{
		if (!debug && SoManyMe.Preference.profile.HasEarnStory(SoManyMe.Story.MOONLIGHT))
		{
			SMMTools.SetActive(moon, true);
			return;
		}
	}
	
	public override IEnumerator StepPlay()
	{
		if (!debug && SoManyMe.Preference.profile.HasEarnStory(SoManyMe.Story.MOONLIGHT))
		{
			yield break;
		}
		
		ChatBooth chat = World.current.chat;
		yield return chat.BeginScene(this);
		
		// The moon is switched on only after the chat has opened, so it appears during the scene.
		SMMTools.SetActive(moon, true);
		
		World.current.PlaySound(moonSound, 1.0f);
		
		Fargo filo = World.current.FindFargo(SoManyMe.Character.FILO);
		World.current.ChangeFargoLeader(filo);
		
		Camcorder camera = World.camera;
		camera.FlyTo(focusTarget, 1.5f);
		
		// Holds for four seconds after the sound and the 1.5 second camera flight begin, before
		// Filo speaks.
		yield return new WaitForSeconds(4.0f);
		
		ChatCharacter filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, ChatAnchor.BottomLeft);
		yield return filoChat.Say(Localized.Text("Wow! Did you see that?"), filoVoice.happy);
		yield return filoChat.Say(Localized.Text("I guess the Fume-Blooms are attracted to moonlight."));
		yield return filoChat.Say(Localized.Text("I bet Brainy would've known that..."));
		yield return filoChat.HideCharacter();
		
		camera.Resume();
		// After resuming, the camera's target size is set to 8; OnSkipScene sets the same value,
		// so both paths leave the camera the same way.
		camera.targetSize = 8.0f;
		
		yield return chat.EndScene();
		
		SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.MOONLIGHT);
		SoManyMe.Preference.profile.Commit();
	}

	public override void OnSkipScene()
	{
		StopAllCoroutines();
		base.OnSkipScene();
		
		World.camera.Resume();
		World.camera.targetSize = 8.0f;
		
		World.current.chat.EndScene();
		
		SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.MOONLIGHT);
		SoManyMe.Preference.profile.Commit();
	}
}
