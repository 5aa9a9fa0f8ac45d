/*
 * Plays the one-time sentry bot encounter. The trooper holds fire while Filo walks and jumps
 * toward it, recoils, and the group agrees to stay out of sight. The dialogue adapts to whether
 * ME_TOO is present and gives its line to Brainy otherwise. Finishing and skipping both earn and
 * commit SENTRY_BOT and set holdFire back to false. Skipping also despawns the family and respawns
 * it at skipPoint.
 */
using UnityEngine;
using System.Collections;
using SoManyMe;
using System.Collections.Generic;


public class TrooperScene : ChatScene
{
	// set "debug" to true if you want the scene to play regardless if you already did it before.
	public	bool		debug;
	public	Transform	meTarget1;
	public	Transform	meTarget2;
	public	Transform	meTarget3;
	public	Transform	focus1;
	public	Transform	focus2;
	public	FiloVoice	filoVoice;
	public	BrainyVoice	brainyVoice;
	public  Trooper		trooper;
	/// <summary>
	/// The point where the whole family is respawned when the scene is skipped.
	/// </summary>
	public	Transform	skipPoint;

	public override IEnumerator StepPlay()
	{
		// skip this scene if you already earned it.
		if (debug == false && Preference.profile.HasEarnStory(Story.SENTRY_BOT))
		{
			yield break;
		}
		Camcorder cameras = Camcorder.current;
		ChatBooth chat = World.current.chat;

		yield return chat.BeginScene(this);
		// Set right after the chat begins so the trooper does not shoot during the scripted
		// approach; it is cleared at the end or on skip.
		trooper.holdFire = true;

		yield return new WaitForSeconds(1f);
		Fargo filo = World.current.FindFargo(SoManyMe.Character.FILO);
		World.current.ChangeFargoLeader(filo);
		filo.StartManualControl();
		yield return filo.WalkTo(8f);
		yield return filo.JumpTo(new Vector3(10f, 5.5f));
		yield return filo.WalkTo(meTarget1.position.x);
		yield return filo.JumpTo(meTarget2.position);
		World.current.SpawnEmoticon(Family.EMOTICON_PANIC, filo, Vector3.up, 1f);
		World.current.PlayVoice(filoVoice.surprised);
		yield return filo.JumpBackTo(meTarget3.position, 2f);

		ChatCharacter filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, ChatAnchor.BottomLeft);

		yield return filoChat.Say(Localized.Text("Watch out!"));

		yield return filoChat.HideCharacter();

		Fargo me = World.current.FindFargo(SoManyMe.Character.ME_TOO);
		// Stays null when ME_TOO is absent, and every later use is guarded by the same me != null
		// check.
		ChatCharacter meChat = null;
		if (me != null)
		{
			meChat = chat.SpawnChatCharacter(SoManyMe.Character.ME_TOO, ChatAnchor.BottomRight);
			yield return meChat.Say(Localized.Text("Phew! That was close."), filoVoice.angry);
			yield return meChat.HideCharacter();
		}

		Fargo brainy = World.current.FindFargo(SoManyMe.Character.BRAINY_ME);
		ChatCharacter brainyChat = chat.SpawnChatCharacter(SoManyMe.Character.BRAINY_ME, ChatAnchor.BottomLeft);
		yield return brainyChat.Say(Localized.Text("That thing was going to shoot us! We'd better stay out of sight."), brainyVoice.hurt);
		if (me != null)
		{
			yield return brainyChat.HideCharacter();
			yield return meChat.Say(Localized.Text("Who would build such a thing?"));
			yield return meChat.HideCharacter();
		}
		else
		{
			yield return brainyChat.Say(Localized.Text("Who would build such a thing?"));
			yield return brainyChat.HideCharacter();
		}

		filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, ChatAnchor.BottomLeft);

		yield return filoChat.Say(Localized.Text("Let's not stick around to find out."), filoVoice.hello);
		yield return filoChat.HideCharacter();

		yield return chat.EndScene();

		World.camera.Resume();

			// Commit this scene to the profile manager, this will signal that it won't play next time the character visits this world
		Preference.profile.EarnStory(Story.SENTRY_BOT);
		Preference.profile.Commit();
		World.current.RestoreFargoControls();
		// Fire resumes only after the profile is committed and controls are back.
		trooper.holdFire = false;
	}


	public override void OnSkipScene()
	{
		StopAllCoroutines();

		base.OnSkipScene();
		World.camera.Resume();
		World.current.RestoreFargoControls();
		Camcorder camera = Camcorder.current;
		camera.Resume();
		// The family is despawned and respawned at skipPoint, so a skip leaves it at a fixed point
		// instead of wherever the interrupted walk stopped.
		World.current.DespawnFargoFamily();
		World.current.SpawnFargoFamily(skipPoint.position);
		trooper.holdFire = false;
		Preference.profile.EarnStory(Story.SENTRY_BOT);
		Preference.profile.Commit();
	}
}
