/*
 * Plays the first meeting with the looping train as a chat cutscene and records it so that it runs
 * only once. When the WORM story is already earned and debug is off, Awake places every worm
 * straight into its spread-out position and StepPlay exits at once. Otherwise StepPlay starts
 * StepSpawnWorms alongside the dialogue, and the worms are activated one after another. Skipping
 * leaves the same saved state as finishing: the achievement is reported, the story is earned, the
 * profile is committed, controls are restored and the worms are placed by SpawnWorms.
 */
using UnityEngine;
using System.Collections;
using SoManyMe;
using System.Collections.Generic;

// Initial scene where you encounter the train that loops around
public class FirstTrainScene : ChatScene
{
	public	bool		debug;
	public	Transform	cameraFocus;
	public	FiloVoice	filoVoice;
	public	BrainyVoice	brainyVoice;
	public	Worm[]		worms;

	void Awake()
	{
		if (debug == false && Preference.profile.HasEarnStory(Story.WORM))
		{
			SpawnWorms();
		}
	}

	/// <summary>
	/// Activates the worms in array order. The next worm is switched on only after the current
	/// one's value exceeds 40, which spaces them out. The first worm starts at 5 and the rest start
	/// at 0.
	/// </summary>
	IEnumerator StepSpawnWorms()
	{
		for (int i = 0; i < worms.Length; ++i)
		{
			Worm worm = worms[i];
			worm.value = (i == 0)? 5f : 0f;
			SMMTools.SetActive(worm.gameObject, true);
			while (worm.value <= 40f)
			{
				yield return null;
			}
		}
	}

	void SpawnWorms()
	{
		for (int i = 0; i < worms.Length; ++i)
		{
			Worm worm = worms[i];
			// Spaces the worms at once rather than over time: worm 0 gets 0, worm 1 gets 40 and
			// worm 2 gets 80.
			worm.value = i * 40f;
			SMMTools.SetActive(worm.gameObject, true);
		}
	}


	public override IEnumerator StepPlay()
	{
		if (debug == false && Preference.profile.HasEarnStory(Story.WORM))
		{
			yield break;
		}

		ChatBooth chat = World.current.chat;
		Camcorder camera = Camcorder.current;

		yield return chat.BeginScene(this);
		Fargo player = World.current.fargo;
		ChatCharacter filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, ChatAnchor.BottomLeft);
		ChatCharacter woodChat = chat.SpawnChatCharacter(SoManyMe.Character.WOODWORD, ChatAnchor.BottomRight);
		StartCoroutine(StepSpawnWorms());

		camera.FlyTo(cameraFocus, 1f);

		player.StartManualControl();
		yield return player.WalkTo(16f);
		World.current.PlayVoice(filoVoice.surprised);
		yield return player.JumpBackTo(new Vector3(12f, 5f));
		yield return filoChat.Say(Localized.Text("Hey! Watch it!"));
		filoChat.HideCharacter();

		World.current.SetFargoFamilyFace(Agent.FACE_RIGHT);

		yield return woodChat.Say(Localized.Text("CHUGGA... CHUGGA... CHUGGA...... WHOOO!!! WHOOOOOOOOOOOO!!!"));
		yield return woodChat.Say(Localized.Text("STEP ASIDE! COMING THROUGH! GOT A SCHEDULE TO KEEP."));
		woodChat.HideCharacter();
		yield return filoChat.Say(Localized.Text("Schedule?!\nIt's going around in circles!"));
		filoChat.HideCharacter();

		Fargo brainy = World.current.FindFargo(SoManyMe.Character.BRAINY_ME);
		// Brainy's line is spoken only when that character is present in the world.
		if (brainy)
		{
			ChatCharacter brainyChat = chat.SpawnChatCharacter(SoManyMe.Character.BRAINY_ME, ChatAnchor.BottomRight);
			yield return brainyChat.Say(Localized.Text("We can probably hitch a ride on its back."), brainyVoice.curious);
			brainyChat.HideCharacter();
		}

		Fargo filo = World.current.FindFargo(SoManyMe.Character.FILO);
		World.current.ChangeFargoLeader(filo);
		yield return filoChat.Say(Localized.Text("ALL ABOARD!"), filoVoice.happy);
		yield return filoChat.HideCharacter();
		yield return chat.EndScene();
		camera.Resume();
		World.current.RestoreFargoControls();

		Preference.profile.ReportAchievement(Achievement.WOODWORD);
		Preference.profile.EarnStory(Story.WORM);
		Preference.profile.Commit();
	}

	public override void OnSkipScene()
	{
		StopAllCoroutines();
		base.OnSkipScene();

		World.camera.Resume();
		Preference.profile.ReportAchievement(Achievement.WOODWORD);
		Preference.profile.EarnStory(Story.WORM);
		Preference.profile.Commit();

		World.current.RestoreFargoControls();
		SpawnWorms();
	}
}
