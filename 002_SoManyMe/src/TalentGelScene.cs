/*
 * Plays the one-time cutscene in which Filo eats Transmuter Fruit and the dad ghost appears to
 * explain it, followed by a tutorial that lasts until the players pass the cliff. StepPlay slows
 * Filo's run speed to 2 for the scripted walk and later restores it from mRunSpeed, which is
 * captured before any change. Finishing and skipping both run StepTransmuterTutorial, which
 * restores controls, shows the tutorial and waits for afterCliffDetector to report true. Only then
 * is TALENT_GEL earned and committed. Skipping also ends the chat, removes the ghost and resets
 * every fargo's run speed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SoManyMe;

public class TalentGelScene : ChatScene
{
	public	bool				debug;
	public	Detector			afterCliffDetector;
	public	Transform			focus1;
	public	Transform			focus2;
	public	Transform			focus3;
	public	Transform			stand1;
	public	Ghost				dad;
	public	AudioClip			stomachSound;
	public	FiloVoice			filoVoice;
	public	BrainyVoice			brainyVoice;

	/// <summary>
	/// Filo's original run speed. Zero means it has not been captured yet, which lets a skip tell
	/// whether StepPlay got far enough to read it.
	/// </summary>
	float				mRunSpeed;

	public override IEnumerator StepPlay()
	{
		if (debug == false && Preference.profile.HasEarnStory(Story.TALENT_GEL))
		{
			yield break;
		}

		ChatBooth chat = World.current.chat;
		Camcorder camera = World.camera;

		yield return chat.BeginScene(this);

		Agent player = World.current.player;

		Fargo filo = World.current.FindFargo(SoManyMe.Character.FILO);
		// Captured only while still zero, so a later run after an interrupted one keeps the first
		// value instead of the lowered 2f.
		if (mRunSpeed == 0f)
		{
			mRunSpeed = filo.runSpeed;
		}

		ChatCharacter filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, ChatAnchor.BottomRight);

		player.StartManualControl();
		yield return player.WalkTo(stand1.position.x);
		float	runSpeed = filo.runSpeed;
		camera.FlyTo(focus1, 3f);
		yield return new WaitForSeconds(1f);
		// The player's manual control ends here, before Filo becomes leader and is taken over.
		player.StopManualControl();

		World.current.ChangeFargoLeader(filo);
		filo.StartManualControl();
		// Slows Filo for the scripted walk. The speed is restored once the walk to x 64.5 ends.
		filo.runSpeed = 2f;
		Fargo brainy = World.current.FindFargo(SoManyMe.Character.BRAINY_ME);
		brainy.StartManualControl();

		yield return filoChat.Say(Localized.Text("(GROOOOOOOWLL)\nI'm so hungry I could eat a [orange]Duffon[-]."), stomachSound);
		filoChat.HideChatBalloon();

		yield return filo.WalkTo(60.5f);

		yield return filoChat.Say("....................");
		filoChat.HideChatBalloon();
		yield return new WaitForSeconds(0.5f);
		World.current.PlayVoice(filoVoice.mischief);
		World.current.SpawnEmoticon(Family.EMOTICON_PANIC, filo, Vector3.up, 1f);
		yield return new WaitForSeconds(0.3f);

		yield return filoChat.Say(Localized.Text("What is THAT!\nMan, would you look at the size of that thing!"));
		filoChat.HideChatBalloon();
		yield return new WaitForSeconds(0.5f);
		filo.FaceLeft();
		yield return new WaitForSeconds(0.8f);
		filo.FaceRight();

		ChatCharacter brainyChat = chat.SpawnChatCharacter(SoManyMe.Character.BRAINY_ME, ChatAnchor.BottomLeft);
		yield return brainyChat.Say(Localized.Text("Uh. I know what you're thinking and it's definitely a bad idea."), brainyVoice.angry);
		brainyChat.HideCharacter();

		yield return filoChat.HideCharacter();

		camera.FlyTo(focus2, 0.5f);
		World.current.PlayVoice(brainyVoice.regret);
		// Not awaited, so Brainy walks toward 60.5 while Filo walks on to 64.5.
		brainy.WalkTo(60.5f);
		yield return filo.WalkTo(64.5f);
		filo.runSpeed = mRunSpeed;
		filo.FaceTo(focus3.position);

		filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, ChatAnchor.BottomLeft);
		yield return filoChat.Say(Localized.Text("Mmmmmmmmm... nom... nom... chewy... succulent... nom... \nso good. \nAhhhhhhh! That hit the spot!"));
		yield return filoChat.Say(Localized.Text("Oooooooh, ngggghhhh, \nI think I ate too fast. \nI feel kind of funny..."), filoVoice.regret);
		yield return filoChat.Say(Localized.Text(".......................\nAck! I'm--I'm [red]RED[-]! \nWhat is this?!"), filoVoice.surprised2);
		filoChat.HideCharacter();
		camera.FlyTo(focus3, 3f);
		dad.FaceTo(filo.body.position);
		dad.Appear();
		World.current.SpawnEmoticon(Family.EMOTICON_PANIC, filo, Vector3.up, 1f);
		yield return brainy.WalkTo(filo.transform.position.x);

		ChatCharacter dadChat = chat.SpawnChatCharacter(SoManyMe.Character.ASIMOV, ChatAnchor.BottomRight);
		yield return dadChat.Say(Localized.Text("That, dear boy, is [red]Transmuter Fruit[-]. Its sap is harmless to most of the local wildlife, .."));
		yield return dadChat.Say(Localized.Text(".. but it seems to have reacted to your DNA in a very specific way."));
		yield return dadChat.Say(Localized.Text("There are several species of this fruit on XIO."));
		yield return dadChat.Say(Localized.Text("Look like this particular one has turned you into [red]jelly[-] substrate."));
		yield return dadChat.Say(Localized.Text("I bet you could use it to [verb]bounce[-] yourself and the Me to higher places."));
		dadChat.HideCharacter();

		yield return filoChat.Say(Localized.Text("NOW you tell me! It'll wear off, right? .......\nRIGHT?!?"), filoVoice.angry);
		filoChat.HideCharacter();
		
		yield return dadChat.Say(Localized.Text("Not to fret, lad. Your DNA is very resillent.\n(I hope...)"));
		dadChat.HideCharacter();

		yield return filoChat.Say(Localized.Text("What was that?"));
		filoChat.HideCharacter();

		yield return dadChat.Say(Localized.Text("Uhh... Nothing! \nNothing at all dear boy. \nYou should be back to normal in no time."));
		yield return dadChat.Say(Localized.Text("Meanwhile, why not try out your new power."));
		dadChat.HideCharacter();

		yield return filoChat.Say(Localized.Text("Why doesn't this adventure come with instructions!\nSigh... Well, here goes nothing..."), filoVoice.mischief);
		dadChat.HideCharacter();

		yield return filoChat.HideCharacter();
		dad.Disappear();
		camera.Resume();
		yield return chat.EndScene();

		yield return new WaitForSeconds(0.5f);

		StartCoroutine(StepTransmuterTutorial());
	}

	IEnumerator StepTransmuterTutorial()
	{
		ChatBooth	chat	= World.current.chat;
		GUIBooth	gui		= World.current.gui;

		World.current.RestoreFargoControls();

		string text = "Eating [cyan]Transmuter Fruit[-] grants a single-use [red]special ability[-].\nRed fruit turns a [green]Me[-] into a [orange]bouncy trampoline[-] that can launch the others to higher places!";

		gui.ShowTutorial(Localized.Text(text));

		// Polls the detector once per frame. The story is earned only after it turns true, so
		// leaving earlier keeps the scene replayable.
		while (afterCliffDetector.value == false)
		{
			yield return null;
		}

		gui.HideTutorial();

		Preference.profile.EarnStory(Story.TALENT_GEL);
		Preference.profile.Commit();
	}

	public override void OnSkipScene()
	{
		StopAllCoroutines();

		Camcorder camera = World.camera;

		camera.Resume();

		ChatBooth chat = World.current.chat;
		// Ends the chat directly instead of calling base.OnSkipScene as the other scenes do.
		chat.EndScene();

		// The null check and reset stop a second skip from despawning the ghost again.
		if (dad != null)
		{
			World.current.DespawnAgent(dad);
			dad = null;
		}

		World.current.RestoreFargoControls();
		World.camera.Resume();

		// Runs only when StepPlay captured a speed. Every fargo, not just Filo, then gets that
		// value, which undoes the 2f slowdown wherever the skip interrupted.
		if (mRunSpeed > 0f)
		{
			for (int i = 0; i < World.current.mFargos.Count; ++i)
			{
				World.current.mFargos[i].runSpeed = mRunSpeed;
			}
		}

		StartCoroutine(StepTransmuterTutorial());
	}
}
