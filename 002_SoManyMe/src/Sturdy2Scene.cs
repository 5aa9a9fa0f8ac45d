/*
 * Plays the reunion cutscene with STURDY_ME when the friend egg object is active and the chapter's
 * next character is STURDY_ME; there is no debug override here. The current leader walks to two
 * stop points while StepFindFargo polls each frame for Sturdy. The main coroutine then waits frame
 * by frame on mFindFargoResult before Brainy walks over and the group turns toward Sturdy. Nothing
 * is saved to the profile, and skipping only stops coroutines and restores controls and camera.
 */
using UnityEngine;
using System.Collections;
using SoManyMe;
using System.Collections.Generic;

public class Sturdy2Scene : ChatScene
{
	public	Transform		stop;
	public	Transform		stop2;
	public	Transform		meStop;
	public	Transform		focus;
	public	FriendItem		friendEgg;
	public	FiloVoice		filoVoice;
	public	BrainyVoice		brainyVoice;
	public	SturdyVoice		sturdyVoice;

	/// <summary>
	/// Written only by StepFindFargo; StepPlay treats a non-null value as the signal that Sturdy
	/// exists.
	/// </summary>
	Fargo		mFindFargoResult;

	/// <summary>
	/// Calls FindFargo once per frame until the character exists, then switches it to manual
	/// control.
	/// </summary>
	IEnumerator StepFindFargo(int character)
	{
		while (true)
		{
			mFindFargoResult = World.current.FindFargo(character);
			if (mFindFargoResult != null)
			{
				break;
			}
			yield return null;
		}
		mFindFargoResult.StartManualControl();
	}

	public override IEnumerator StepPlay()
	{
		if (SMMTools.GetActive(friendEgg.gameObject) == false)
		{
			yield break;
		}

		if (Preference.profile.GetNextChapterCharacter(World.current.chapterKey) != Character.STURDY_ME)
		{
			yield break;
		}

		// If the player is in the dinosaur, it exits and the scene waits 0.3 s before starting.
		if (World.current.player == World.current.dinosaur)
		{
			World.current.dinosaur.ExitDinosaur();
			yield return new WaitForSeconds(0.3f);
		}

		ChatBooth chat = World.current.chat;
		Camcorder camera = Camcorder.current;
		yield return chat.BeginScene(this);
		camera.FlyTo(focus, 1f);
		yield return new WaitForSeconds(0.5f);

		Fargo player = World.current.fargo;

		StartCoroutine(StepFindFargo(SoManyMe.Character.STURDY_ME));
		yield return player.WalkTo(stop.position.x);
		yield return new WaitForSeconds(0.2f);
		yield return player.WalkTo(stop2.position.x);
		yield return new WaitForSeconds(0.1f);

		while (mFindFargoResult == null)
		{
			yield return null;
		}
		Fargo brainy = World.current.FindFargo(SoManyMe.Character.BRAINY_ME);
		brainy.StartManualControl();
		yield return brainy.WalkTo(meStop.position.x);

		Fargo filo = World.current.FindFargo(SoManyMe.Character.FILO);
		World.current.ChangeFargoLeader(filo);

		Fargo sturdy = World.current.FindFargo(SoManyMe.Character.STURDY_ME);
		List<Fargo>	fargos = World.current.mFargos;
		// Turns every other fargo toward Sturdy, and Sturdy toward Filo.
		for (int i = fargos.Count - 1; i >= 0; --i)
		{
			Fargo fargo = fargos[i];
			if (fargo == sturdy)
			{
				fargo.FaceTo(filo.body.position);
			}
			else
			{
				fargo.FaceTo(sturdy.body.position);
			}
		}
		World.current.SpawnEmoticon(Family.EMOTICON_PANIC, filo, Vector3.up, 1f);
		yield return filo.Jump();
		yield return filo.Jump();

		ChatCharacter filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, ChatAnchor.BottomLeft);
		yield return filoChat.Say(Localized.Text("Sturdy!"), filoVoice.happy);
		filoChat.HideCharacter();

		ChatCharacter brainyChat = chat.SpawnChatCharacter(SoManyMe.Character.BRAINY_ME, ChatAnchor.BottomLeft);
		yield return brainyChat.Say(Localized.Text("Good to see you back!"), brainyVoice.surprised);
		yield return brainy.Jump();
		yield return brainy.Jump();

		ChatCharacter sturdyChat = chat.SpawnChatCharacter(SoManyMe.Character.STURDY_ME, ChatAnchor.BottomRight);
		yield return sturdyChat.Say(Localized.Text("You again!\nCan't you just let me sleep in peace?"), sturdyVoice.whoa);
		sturdyChat.HideCharacter();
		yield return brainyChat.HideCharacter();
		// Sturdy and then Brainy walk to Filo, one after the other, before controls return.
		yield return sturdy.WalkTo(filo.body.position.x);
		yield return brainy.WalkTo(filo.body.position.x);
		World.current.RestoreFargoControls();
		World.camera.Resume();

		yield return chat.EndScene();
	}


	public override void OnSkipScene()
	{
		StopAllCoroutines();

		base.OnSkipScene();
		World.current.RestoreFargoControls();
		World.camera.Resume();
	}
}
