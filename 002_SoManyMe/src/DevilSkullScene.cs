/*
 * Plays a one-time cutscene where Filo remarks on an item and walks over to it, then records the
 * DEVIL_SKULL story in the saved profile. Awake shows the egg object only while that story is
 * unearned or debug is set. StepPlay and OnSkipScene both end by earning and committing the story,
 * so the scene does not replay.
 */
using System.Collections;
using UnityEngine;

public class DevilSkullScene : ChatScene
{
	public bool debug = false;
	public Transform focusTarget;
	public GameObject egg;
	public Transform itemPoint;
	
	public FiloVoice filoVoice;
	
	void Awake ()
	{
		// When the story is already earned, the egg is left as the scene placed it; debug skips
		// this check so the egg is always switched on.
		if (!debug && SoManyMe.Preference.profile.HasEarnStory(SoManyMe.Story.DEVIL_SKULL))
		{
			return;
		}

		SMMTools.SetActive(egg, true);
	}
	
	public override IEnumerator StepPlay()
	{
		ChatBooth chat = World.current.chat;
		Camcorder camera = World.camera;
		
		// The 0.5 second camera flight starts before the chat opens, so it overlaps the opening of
		// the scene.
		camera.FlyTo(focusTarget, 0.5f);
		
		yield return chat.BeginScene(this);

		Fargo filo = World.current.FindFargo(SoManyMe.Character.FILO);
		World.current.ChangeFargoLeader(filo);
		
		ChatCharacter filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, ChatAnchor.BottomLeft);
		yield return filoChat.Say(Localized.Text("That look old, maybe it is from that weird ruin."), filoVoice.curious);
		yield return filoChat.HideCharacter();

		// Only the x of itemPoint is used, so Filo moves horizontally to the item.
		yield return filo.WalkTo(itemPoint.position.x);

		camera.Resume();
		
		yield return chat.EndScene();
		
		World.camera.Resume();
		
		SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.DEVIL_SKULL);
		SoManyMe.Preference.profile.Commit();
	}
	
	public override void OnSkipScene()
	{
		// Stops StepPlay so none of its remaining steps run after this cleanup.
		StopAllCoroutines();
		base.OnSkipScene();
		World.camera.Resume();
		World.current.chat.EndScene();
		
		// A skipped scene still earns the story, so later visits behave as if it had been watched.
		SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.DEVIL_SKULL);
		SoManyMe.Preference.profile.Commit();
	}
}
