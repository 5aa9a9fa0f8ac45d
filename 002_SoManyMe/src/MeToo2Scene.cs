/*
 * Plays the reunion cutscene with the ME_TOO character. It runs only while the friend egg object
 * is active and, unless debug is set, only when the chapter's next character is ME_TOO. Filo leads
 * through two stop points while a background coroutine polls each frame for the ME_TOO fargo and
 * puts it under manual control once it exists. After the reunion, everyone turns to face, the
 * dialogue plays, and controls and camera are restored. No story is earned here, and skipping only
 * stops coroutines and restores controls and camera.
 */
using UnityEngine;
using System.Collections;
using SoManyMe;
using System.Collections.Generic;

public class MeToo2Scene : ChatScene
{
	public 	bool		debug;
	public	Transform	stop;
	public	Transform	stop2;
	public	Transform	meStop;
	public	Transform	focus;
	public	FriendItem	friendEgg;
	public	FiloVoice	filoVoice;
	public	SturdyVoice	sturdyVoice;

	/// <summary>
	/// Written by StepFindFargo and stays null until the ME_TOO fargo is found.
	/// </summary>
	Fargo		mFindFargoResult;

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

		if (debug == false && Preference.profile.GetNextChapterCharacter(World.current.chapterKey) != Character.ME_TOO)
		{
			yield break;
		}

		// When the player is riding the dinosaur, it exits first and the scene waits 0.3 s before
		// starting.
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

		Fargo filo = World.current.FindFargo(SoManyMe.Character.FILO);
		World.current.ChangeFargoLeader(filo);

		// Runs beside the walks below, so ME_TOO can appear at any point while Filo moves.
		StartCoroutine(StepFindFargo(SoManyMe.Character.ME_TOO));
		yield return filo.WalkTo(stop.position.x);
		yield return new WaitForSeconds(0.1f);
		yield return filo.WalkTo(stop2.position.x);
		yield return new WaitForSeconds(0.1f);

		yield return World.current.WaitForFargo(SoManyMe.Character.ME_TOO);
		Fargo me = World.current.FindFargo(SoManyMe.Character.ME_TOO);
		me.StartManualControl();
		yield return me.WalkTo(meStop.position.x);
		yield return new WaitForSeconds(0.1f);

		World.current.ChangeFargoLeader(filo);

		List<Fargo>	fargos = World.current.mFargos;
		// Every fargo except ME_TOO turns toward it, and ME_TOO turns toward Filo.
		for (int i = fargos.Count - 1; i >= 0; --i)
		{
			Fargo fargo = fargos[i];
			if (fargo == me)
			{
				fargo.FaceTo(filo.body.position);
			}
			else
			{
				fargo.FaceTo(me.body.position);
			}
		}
		World.current.SpawnEmoticon(Family.EMOTICON_PANIC, me, Vector3.up, 1f);
		yield return me.Jump();
		yield return me.Jump();

		ChatCharacter meChat = chat.SpawnChatCharacter(SoManyMe.Character.ME_TOO, ChatAnchor.BottomRight);
		yield return meChat.Say(Localized.Text("Am I glad to see you guys!"), filoVoice.hello);
		meChat.HideCharacter();

		Fargo sturdy = World.current.FindFargo(SoManyMe.Character.STURDY_ME);
		ChatCharacter sturdyChat = chat.SpawnChatCharacter(SoManyMe.Character.STURDY_ME, ChatAnchor.BottomLeft);
		yield return sturdyChat.Say(Localized.Text("If it isn't my favorite stepping stone! If you're all done hugging it out can we get going?"), sturdyVoice.hello);
		sturdyChat.HideCharacter();
		yield return me.WalkTo(filo.transform.position.x);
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
