/*
 * Plays a one-time cutscene in which Brainy appears after a second Ark Seed and talks with Filo.
 * The scene exits at once if the FIRST_ARK_SEED2 story is already earned. Otherwise Filo becomes
 * leader and walks in, and a side coroutine finishes his walk. Meanwhile the main routine waits
 * frame by frame for Brainy to exist, then freezes him and waits on mFiloIsWalking before the
 * dialogue starts. The story is recorded either at the end of the dialogue or in OnSkipScene, so a
 * skipped scene also never replays.
 */
using UnityEngine;
using System.Collections;

using SoManyMe;

public class FirstArkSeed2Scene : ChatScene
{
	public Transform focus1;
	public SFX brainySound;
	public SFXSet sound;
	public FiloVoice filoVoice;
	public BrainyVoice brainyVoice;
	
	/// <summary>
	/// Set true just before StepFiloWalkTo starts and cleared as its last step; StepPlay spins on
	/// it so the dialogue waits until Filo has arrived.
	/// </summary>
	bool mFiloIsWalking = false;
	
	/// <summary>
	/// Jumps Filo to the fixed point (32, 5) first, then walks him to x and turns him right, and
	/// only then clears the walking flag.
	/// </summary>
	IEnumerator StepFiloWalkTo (Fargo filo, float x)
	{
		yield return filo.JumpTo(new Vector3(32, 5, 0));
		yield return filo.WalkTo(x);
		filo.FaceRight();
		mFiloIsWalking = false;
	}
	
	override public IEnumerator StepPlay ()
	{
		// Once the story is earned, the cutscene never runs again, even on a later visit.
		if (Preference.profile.HasEarnStory(SoManyMe.Story.FIRST_ARK_SEED2))
		{
			yield break;
		}
		
		ChatBooth chat = World.current.chat;
		yield return chat.BeginScene(this);
		
		Camcorder camera = World.camera;
		
		camera.FlyTo(focus1, 3);
		
		Fargo filo = World.current.FindFargo(SoManyMe.Character.FILO);
		World.current.ChangeFargoLeader(filo);
		ChatCharacter filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, ChatAnchor.BottomRight);
		yield return filo.WalkTo(30);

		mFiloIsWalking = true;
		StartCoroutine(StepFiloWalkTo(filo, 37.5f));
		
		Fargo brainy = null;
		// There is no timeout: FindFargo is polled once per frame until Brainy has been spawned,
		// however long that takes.
		while (brainy == null)
		{
			yield return null;
			brainy = World.current.FindFargo(SoManyMe.Character.BRAINY_ME);
		}
		
		sound.Play(brainySound);
		// Brainy is put under manual control and given one frame, then all actions and velocity
		// are cleared so he stands still facing right during the talk.
		brainy.StartManualControl();
		yield return null;
		brainy.StopAllActions();
		brainy.velocity = Vector3.zero;
		brainy.FaceRight();
		
		while (mFiloIsWalking)
		{
			yield return null;
		}
		
		ChatCharacter brainyChat = chat.SpawnChatCharacter(SoManyMe.Character.BRAINY_ME, ChatAnchor.BottomLeft);
		filo.FaceTo(brainy.transform.position);
		yield return new WaitForSeconds(0.2f);
		yield return filoChat.Say(Localized.Text("[orange]Brainy![-] Isn't you in that weird ruin?"), filoVoice.happy);
		yield return brainyChat.Say(Localized.Text("I was analysing an ancient rock and then..."));
		yield return brainyChat.Say(Localized.Text("Nothing. \nEverything went dark."), brainyVoice.regret);
		brainyChat.HideCharacter();
		yield return filoChat.Say(Localized.Text("It's like you somehow reverted back to a Seed."));
		filoChat.HideCharacter();
		yield return brainyChat.Say(Localized.Text("I appeared after you touched another [green]Ark Seed[-]?"));
		filoChat.HideCharacter();
		yield return brainyChat.Say(Localized.Text("Fascinating... \nThis will require further research."));
		yield return brainyChat.Say(Localized.Text("We must find the others!"), brainyVoice.woo);
		brainyChat.HideCharacter();
		yield return filoChat.Say(Localized.Text("Let's not be too hasty. \nI could do with some peace and quiet."));
		filoChat.HideCharacter();
		yield return brainy.WalkTo(filo.transform.position.x);
		filo.FaceRight();
		yield return new WaitForSeconds(0.2f);
		brainyChat.HideCharacter();
		
		camera.Resume();
		World.current.RestoreFargoControls();
		World.camera.Resume();
		yield return chat.EndScene();
		
		// The story is earned only after EndScene, and Commit persists it to the profile.
		Preference.profile.EarnStory(SoManyMe.Story.FIRST_ARK_SEED2);
		Preference.profile.Commit();
		
		Agent player = World.current.player;
		sound.RemoveAllSources(2.0f);
	}
	
	override public void OnSkipScene ()
	{
		// The story is earned before coroutines are stopped, so a skip counts as seeing the scene;
		// StopAllCoroutines also ends StepFiloWalkTo.
		Preference.profile.EarnStory(SoManyMe.Story.FIRST_ARK_SEED2);
		Preference.profile.Commit();
		
		StopAllCoroutines();
		base.OnSkipScene();
		World.current.RestoreFargoControls();
		World.camera.Resume();
		sound.RemoveAllSources(2.0f);
	}
}
