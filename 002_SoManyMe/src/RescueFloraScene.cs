/*
 * Runs the rescue cutscene after the Doombloom is beaten. Flora is spawned at the boss's hold and
 * walks a fixed route in a side coroutine while the main routine waits for the player to reach x =
 * 117. The player is walked into place and the dialogue waits until Flora arrives. Sturdy and
 * Brainy lines are added only when they exist. Flora then leaves in parallel, and the story is
 * earned with a completion score report, both at the end and in OnSkipScene.
 */
using UnityEngine;
using System.Collections;

using SoManyMe;

public class RescueFloraScene : ChatScene
{
	public Transform floraOnDoombloom;
	public Transform focusTarget;
	public FiloVoice filoVoice;
	public FloraVoice floraVoice;
	public SturdyVoice sturdyVoice;
	public BrainyVoice brainyVoice;
	public SFXSet sound;
	public SFX kissSound;
	public Song song;
	public GameObject kissEffect;
	
	/// <summary>
	/// True while StepWalkFloraToTarget is moving Flora; StepPlay waits on it before the dialogue.
	/// </summary>
	bool mFloraWalking = false;
	
	/// <summary>
	/// Walks and jumps Flora over the platforms to x = 126, turns her left, and clears the walking
	/// flag last.
	/// </summary>
	IEnumerator StepWalkFloraToTarget (Flora flora)
	{
		mFloraWalking = true;
		
		yield return flora.WalkTo(113);
		yield return flora.JumpTo(new Vector3(115, 2));
		yield return flora.WalkTo(118.5f);
		yield return flora.JumpTo(new Vector3(120, 3));
		yield return flora.WalkTo(126);
		flora.FaceLeft();
		
		mFloraWalking = false;
	}
	
	override public IEnumerator StepPlay ()
	{
		Flora flora = (Flora)World.current.SpawnAgent(Family.FLORA, floraOnDoombloom.position, Quaternion.identity);
		flora.StartManualControl();
		mFloraWalking = true;
		StartCoroutine(StepWalkFloraToTarget(flora));
		
		// Waits frame by frame, with no timeout, until a player exists and is at x >= 117.
		while (true)
		{
			Agent pp = World.current.player;
			
			if (pp != null)
			{
				if (pp.body.position.x >= 117)
				{
					break;
				}
			}
			
			yield return null;
		}
		
		ChatBooth chat = World.current.chat;
		yield return chat.BeginScene(this);
		
		Fargo filo = World.current.FindFargo(SoManyMe.Character.FILO);
		Fargo me = World.current.FindFargo(SoManyMe.Character.ME_TOO);
		
		Fargo player = World.current.fargo;
		player.StartManualControl();
		
		Camcorder camera = World.camera;
		camera.FlyTo(focusTarget, 2);
		Turntable.shared.PlaySong(song);
		yield return player.WalkTo(118);
		yield return player.JumpTo(new Vector3(121, 3));
		yield return player.WalkTo(123.0f);
		player.FaceRight();
		
		// The player has arrived; the dialogue also waits here until Flora has finished her route.
		while (mFloraWalking)
		{
			yield return null;
		}
		
		ChatCharacter floraChat = chat.SpawnChatCharacter(SoManyMe.Character.FLORA_HIDDEN, ChatAnchor.BottomRight);
		floraChat.speakerLabel.text = Localized.Text("Girl");
		yield return floraChat.Say(Localized.Text("You saved me! Oh, thank you!\nThank you so very much!"), floraVoice.glad);
		
		yield return flora.Jump();
		yield return flora.Jump();
		yield return floraChat.HideCharacter();
		player.StopManualControl();
		
		World.current.ChangeFargoLeader(filo);
		filo.StartManualControl();
		filo.FaceRight();
		ChatCharacter filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, ChatAnchor.BottomLeft);
		yield return filoChat.Say(Localized.Text("It was nothing, really."), filoVoice.hello);
		yield return filoChat.HideCharacter();
		
		// Stays null when Sturdy is absent, and later lines check it before speaking; brainyChat
		// works the same way.
		ChatCharacter sturdyChat = null;
		Fargo sturdy = World.current.FindFargo(SoManyMe.Character.STURDY_ME);
		if (sturdy != null)
		{
			sturdyChat = chat.SpawnChatCharacter(SoManyMe.Character.STURDY_ME, ChatAnchor.BottomRight);
			yield return sturdyChat.Say(Localized.Text("Nothing?! Are you kidding?!!\nDid you see the size of that thing?"), sturdyVoice.whoa);
			yield return sturdyChat.HideCharacter();
		}
		
		Fargo brainy = World.current.FindFargo(SoManyMe.Character.BRAINY_ME);
		ChatCharacter brainyChat = null;
		if (brainy != null)
		{
			brainyChat = chat.SpawnChatCharacter(SoManyMe.Character.BRAINY_ME, ChatAnchor.BottomLeft);
			yield return brainyChat.Say(Localized.Text("I did! It was HUUUUUUUGE."), brainyVoice.surprised);
		}
		
		ChatCharacter meChat = chat.SpawnChatCharacter(SoManyMe.Character.ME_TOO, ChatAnchor.BottomRight);
		yield return meChat.Say(Localized.Text("Did you see me fight those tentacles?\nThey were all like WHUPPAH!\nAnd I was like WHOOOOSH."), filoVoice.happy);
		yield return meChat.HideCharacter();
		
		if (brainyChat != null)
		{
			yield return brainyChat.Say(Localized.Text("Actually, you did exactly what the\nrest of us did. And we all did\nwhat Filo did. So--"));
			yield return brainyChat.HideCharacter();
		}
		
		yield return filoChat.Say(Localized.Text("I'm just glad you're all right,\nMiss."));

		yield return floraChat.Say(Localized.Text("[purple]Flora[-]. My name's [purple]Flora[-]."), floraVoice.hello);
		// After Flora gives her name, her label switches from "Girl" to her character name.
		floraChat.speakerLabel.text = SoManyMe.Character.GetName(SoManyMe.Character.FLORA_HIDDEN);
		yield return filoChat.Say(Localized.Text("Well, [purple]Flora[-]. I'm [green]Filo[-]\nand these are all [orange]Me[-]."), filoVoice.hello);
		yield return floraChat.HideCharacter();
		yield return filoChat.Say(Localized.Text("It looks like the path is clear.\nI'm sure now you can get back home."));
		yield return filoChat.HideCharacter();
		yield return floraChat.Say(Localized.Text("Splendid! Oh, happy day!\nI'd better get back home,\nmy parents will be worried sick."), floraVoice.happy2);
		yield return floraChat.Say(Localized.Text("I'm never going into another\ncave as long as I live!\nThanks again for saving me, Folo."));
		yield return floraChat.HideCharacter();
		yield return filoChat.Say(Localized.Text("Actually, my name is--"), filoVoice.regret);
		floraChat.HideCharacter();
		filoChat.HideCharacter();
		yield return new WaitForSeconds(0.5f);
		yield return flora.WalkTo(124);
		
		sound.Play(kissSound);
		SMMTools.SetActive(kissEffect, true);
		yield return new WaitForSeconds(0.3f);
		// Flora leaves in parallel and is despawned at x = 138 while the group keeps talking.
		StartCoroutine(StepFloraLeave(flora));
		
		yield return new WaitForSeconds(2.0f);
		yield return meChat.Say(Localized.Text("Oooooooooooooh!"), filoVoice.mischief);
		
		if (brainy)
		{
			yield return brainyChat.Say(Localized.Text("[green]Filo[-] has a girlfriend!"), brainyVoice.angry);
			yield return brainyChat.HideCharacter();
		}
		yield return meChat.HideCharacter();
		
		if (sturdyChat != null)
		{
			yield return sturdyChat.Say(Localized.Text("Hey, not fair! Where's my kiss.\nI helped too."), sturdyVoice.hello);
			yield return sturdyChat.HideCharacter();
		}
		
		yield return filoChat.Say(Localized.Text("C'mon, guys. Let's go."), filoVoice.hello);
		filoChat.HideCharacter();
		
		// The story, the achievement report and the commit happen only after the full dialogue.
		Preference.profile.EarnStory(SoManyMe.Story.DEFEAT_DOOMBLOOM);
		Preference.profile.ReportCompletionAchievementScore();
		Preference.profile.Commit();
		
		yield return chat.EndScene();
		World.camera.Resume();
		World.current.RestoreFargoControls();
	}
	
	IEnumerator StepFloraLeave (Flora flora)
	{
		yield return flora.WalkTo(130);
		yield return flora.JumpTo(new Vector3(132, 4));
		yield return flora.WalkTo(138.0f);
		World.current.DespawnAgent(flora);
	}
	
	/// <summary>
	/// A skip earns the same story and reports the same score as watching to the end.
	/// </summary>
	override public void OnSkipScene ()
	{
		StopAllCoroutines();
		
		Preference.profile.EarnStory(SoManyMe.Story.DEFEAT_DOOMBLOOM);
		Preference.profile.ReportCompletionAchievementScore();
		Preference.profile.Commit();
		
		base.OnSkipScene();
		World.camera.Resume();
		World.current.RestoreFargoControls();
	}
}
