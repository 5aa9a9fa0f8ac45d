/*
 * Plays the scene in which Filo finds an egg and ME_TOO appears and keeps following him, then
 * records this friend, the POWERUP story and achievements in the profile. Awake hides the egg once
 * POWERUP is earned, and StepPlay exits at once in that case unless debug is set. StepPlay saves
 * Filo's own run speed in filoRunSpeed, forces both characters to speed 4 for the scripted walks,
 * and later gives both the saved speed; OnSkipScene uses the same field for every Fargo.
 * StepFiloWalkTo clears filoIsWalking when Filo's walk ends, so StepPlay can set up ME_TOO while
 * Filo is still walking. The played path and the skip path end with the same profile writes
 * followed by Commit.
 */
using UnityEngine;
using System.Collections;
using SoManyMe;

public class FirstEggScene : ChatScene
{
	public bool 	debug;
	public Transform	cameraFocus1;
	public Transform	cameraFocus2;
	public Transform	cameraFocus3;
	public Transform	cameraFocus4;
	public Transform	cameraFocus5;
	public FiloVoice filoVoice;
	public FriendItem friendEgg;
	/// <summary>
	/// Filo's own run speed, captured in StepPlay before the scripted value of 4 is set; if a skip
	/// comes before that capture, OnSkipScene applies this initial 4 to every Fargo.
	/// </summary>
	float 	filoRunSpeed = 4;
	/// <summary>
	/// Set true by StepPlay just before StepFiloWalkTo starts, and cleared by that coroutine;
	/// StepPlay polls it each frame.
	/// </summary>
	bool	filoIsWalking = true;

	void Awake()
	{
		// With POWERUP earned, StepPlay returns without playing (unless debug), so the egg object
		// is deactivated at load.
		if(Preference.profile.HasEarnStory(Story.POWERUP))
			SMMTools.SetActive(friendEgg.gameObject, false);
	}
	
	/// <summary>
	/// Turns the end of a walk into a flag: StepPlay starts this with StartCoroutine and keeps
	/// running instead of waiting on the walk itself.
	/// </summary>
	IEnumerator StepFiloWalkTo(Fargo filo, float x)
	{
		yield return filo.WalkTo(x);
		filoIsWalking = false;
	}

	public override IEnumerator StepPlay()
	{
		if(!debug && Preference.profile.HasEarnStory(Story.POWERUP)) yield break;

		Camcorder camera = World.camera;
		ChatBooth chat = World.current.chat;
		
		yield return chat.BeginScene(null);

		Fargo filo = World.current.FindFargo(Character.FILO);

		// Filo is made leader and put under manual control so the script, not the player, moves
		// him.
		World.current.ChangeFargoLeader(filo);

		// Saved before the run speed is overwritten with 4 below, so it can be given back to both
		// characters later.
		filoRunSpeed = filo.runSpeed;
		filo.StartManualControl();
		
		ChatCharacter filoChat = chat.SpawnChatCharacter(Character.FILO, ChatAnchor.BottomLeft);

		camera.FlyTo(cameraFocus1, 1f);
		yield return new WaitForSeconds(0.2f);
		yield return filoChat.ShowCharacter();

		yield return filoChat.Say(Localized.Text("What's this?"), filoVoice.curious);
		yield return filoChat.Say(Localized.Text("An egg!\nNever did get that breakfast."), filoVoice.happy);

		yield return filoChat.HideCharacter();
		chat.DespawnChatCharacter(filoChat);

		camera.FlyTo(cameraFocus2, 3f);
		filo.runSpeed = 4;
		filoIsWalking = true;
		StartCoroutine(StepFiloWalkTo(filo, 41));

		// ME_TOO may not exist yet, so FindFargo is retried once per frame; there is no timeout,
		// so the scene waits as long as it stays null.
		Fargo me = null;
		while(me==null)
		{
			yield return null;
			me = World.current.FindFargo(Character.ME_TOO);
		}
		me.StartManualControl();

		// ME_TOO is only pulled forward, to x 38, when it stands left of x 37, and this walk is
		// not awaited before it turns right.
		if(me.body.position.x < 37)
		{
			me.WalkTo(38);
		}
		me.FaceRight();

		while(filoIsWalking) yield return null;

		yield return new WaitForSeconds(0.2f);
		filo.FaceLeft();

		yield return new WaitForSeconds(0.1f);
		World.current.PlayVoice(filoVoice.surprised2);

		yield return new WaitForSeconds(0.1f);
		filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, ChatAnchor.BottomRight);
		ChatCharacter meChat = chat.SpawnChatCharacter(SoManyMe.Character.ME_TOO, ChatAnchor.BottomLeft);
		// The speaker name stays hidden until it is replaced with Character.GetName after the
		// jumping exchange.
		meChat.speakerLabel.text = "???";

		filo.FaceLeft();
		filo.JumpBackTo(new Vector3(43,6.5f,0));
		World.current.SpawnEmoticon(Family.EMOTICON_PANIC, filo);
		yield return filoChat.Say(Localized.Text("Ngyyaaah!"));
		yield return filoChat.Say(Localized.Text("Where'd you come from?!\nAnd what did you do with my breakfast?"));
		
		yield return meChat.Say(Localized.Text("Wh-where am I...\nWho am I?"), filoVoice.regret2);
		yield return meChat.HideCharacter();

		yield return filoChat.Say(Localized.Text("How am I supposed to know?"));
		yield return filoChat.Say(Localized.Text("Well... nice meeting you,\nbut I'm still hungry...\nSee ya' around."), filoVoice.hello);

		yield return filoChat.HideCharacter();
		// ME_TOO gets the same scripted speed 4 as Filo, so their walks stay matched.
		me.runSpeed = 4;
		yield return new WaitForSeconds(0.2f);

		camera.FlyTo(cameraFocus3, 2f);
		// ME_TOO's walk is not awaited; only Filo's walk to 47 is, so both move at once and the
		// scene continues when Filo arrives.
		me.WalkTo(42);
		yield return filo.WalkTo(47);

		yield return new WaitForSeconds(0.2f);
		filo.FaceLeft();
		yield return filoChat.Say("......");
		yield return filoChat.HideCharacter();
		yield return new WaitForSeconds(0.1f);
		// From here both characters use Filo's saved speed, so ME_TOO moves at Filo's original
		// pace for the rest of the scene.
		filo.runSpeed = filoRunSpeed;
		me.runSpeed = filoRunSpeed;

		camera.FlyTo(cameraFocus4, 1f);
		me.WalkTo(51);
		yield return filo.WalkTo(51);
		yield return filo.JumpTo(new Vector3(53, 9.5f));
		// Filo's last walk is left running while ME_TOO repeats the same route (walk to 51, jump
		// to 53, 9.5), so ME_TOO visibly trails him.
		filo.WalkTo(59.5f);

		yield return me.WalkTo(51);
		yield return me.JumpTo(new Vector3(53, 9.5f));
		me.FaceRight();
		yield return me.WalkTo(54.5f);

		me.FaceRight();
		yield return new WaitForSeconds(0.2f);
		filo.FaceLeft();
		yield return filoChat.Say(Localized.Text("Hey, stop that!"), filoVoice.angry);
		
		yield return filoChat.Say(Localized.Text("I can't have you following me around, cramping my style."));
		World.current.SpawnEmoticon(Family.EMOTICON_ME, filo);
		yield return filoChat.Say(Localized.Text("I'm supposed to save the world!\n[red]ME![-]"));

		World.current.SpawnEmoticon(Family.EMOTICON_ME, me);
		yield return meChat.Say(Localized.Text("[red]Me?[-]\nYes, I'm me too!"), filoVoice.happy);
		
		yield return filoChat.HideCharacter();
		yield return meChat.HideCharacter();
		
		yield return new WaitForSeconds(0.2f);
		// Only Filo's jump is awaited; ME_TOO's jump starts in the same frame, so each pair of
		// jumps happens together.
		me.Jump();
		yield return filo.Jump();
		me.Jump();
		yield return filo.Jump();

		meChat.speakerLabel.text = SoManyMe.Character.GetName(SoManyMe.Character.ME_TOO);

		yield return filoChat.Say(Localized.Text("Cut it out!"), filoVoice.angry);
		yield return filoChat.HideCharacter();
		yield return meChat.Say(Localized.Text("When you move, I have this uncontrollable urge to move too.\nI can't help myself!"));
		yield return meChat.HideCharacter();
		
		yield return filoChat.Say(Localized.Text("Listen, you might look like me, you might even think you're me."));
		World.current.SpawnEmoticon(Family.EMOTICON_ASK, filo);
		yield return filoChat.Say(Localized.Text("But this quest is only big enough for one of us. So I'm gonna go, and you're gonna stay. Got it?"), filoVoice.hello);
		yield return meChat.Say(Localized.Text("But.."), filoVoice.regret2);
		
		// These hides are not awaited, so both characters hide at the same time.
		filoChat.HideCharacter();
		meChat.HideCharacter();
		
		yield return new WaitForSeconds(0.2f);
		camera.FlyTo(cameraFocus5, 1f);
		me.WalkTo(59);
		filo.FaceRight();
		yield return filo.JumpTo(new Vector3(63.5f, 7.5f));
		filo.WalkTo(69.5f);

		yield return me.WalkTo(59.5f);
		yield return me.JumpTo(new Vector3(63.5f, 7.5f));
		yield return me.WalkTo(64.5f);

		yield return new WaitForSeconds(0.1f);
		filo.FaceLeft();
		World.current.SpawnEmoticon(Family.EMOTICON_ANGRY, filo);
		World.current.PlayVoice(filoVoice.surprised2);
		yield return filoChat.Say(Localized.Text("Arrrrrgggghhhhhhh!"));
		
		me.Jump();
		yield return filo.Jump();
		me.Jump();
		yield return filo.Jump();

		yield return filoChat.Say(Localized.Text("I'm not going to be able to get rid of you, am I?"));
		yield return meChat.Say(Localized.Text("Doesn't look like it."), filoVoice.hello);
		meChat.HideCharacter();

		yield return filoChat.Say(Localized.Text("Fine! You can come along.\nBut at least try to stay out of my way."), filoVoice.mischief);
		yield return filoChat.Say(Localized.Text("(Man, can this day get ANY weirder.)"));

		filoChat.HideCharacter();
		meChat.HideCharacter();
		
		yield return me.WalkTo(69);
		yield return new WaitForSeconds(0.1f);
		filo.FaceRight();
		
		// The Fargo timeline is reset and manual control is released before the camera resumes and
		// the chat scene ends.
		World.current.ResetFargoTimeline();
		filo.StopManualControl();
		me.StopManualControl();

		camera.Resume();
		
		yield return chat.EndScene();

		// The friend count is read after AcquireLevelFriend, so it is taken once this friend is
		// recorded; Commit comes last, after every profile change.
		Preference.profile.AcquireLevelFriend(World.current.levelKey, 0);
		Preference.profile.EarnStory(Story.POWERUP);
		Preference.profile.ReportAchievement(Achievement.FIRST_ME);
		Preference.profile.ReportAchievementScore(Achievement.SCORE_COLLECT_ME, (byte)Preference.profile.CountAcquiredFriends());
		Preference.profile.ReportCompletionAchievementScore();
		Preference.profile.Commit();

		yield break;
	}

	public override void OnSkipScene()
	{
		// Stops StepPlay and StepFiloWalkTo first, so no scripted step runs after the cleanup
		// below.
		StopAllCoroutines();
		World.camera.Resume();
		World.current.chat.EndScene();
		World.current.ResetFargoTimeline();

		// Every Fargo gets filoRunSpeed back and is released from manual control, because a skip
		// can come while speeds are still the scripted 4.
		for(int index=World.current.mFargos.Count-1;index>=0;index--)
		{
			Fargo fargo = World.current.mFargos[index];
			fargo.runSpeed = filoRunSpeed;
			fargo.StopManualControl();
		}

		Preference.profile.AcquireLevelFriend(World.current.levelKey, 0);
		Preference.profile.EarnStory(Story.POWERUP);
		Preference.profile.ReportAchievement(Achievement.FIRST_ME);
		Preference.profile.ReportAchievementScore(Achievement.SCORE_COLLECT_ME, (byte)Preference.profile.CountAcquiredFriends());
		Preference.profile.ReportCompletionAchievementScore();
		Preference.profile.Commit();


		// When only one Fargo exists, the second one is created here: the count is set to 2 first,
		// then the current fargo's OnAcquireNewFriend runs, a Fargo is spawned at this scene's
		// position, and the bridge is reloaded.
		if(World.current.countFargos == 1)
		{	
			World.current.countFargos = 2;
			World.current.fargo.OnAcquireNewFriend();
			World.current.SpawnFargo(transform.position);
			World.current.ReloadFargoBridge();
		}
	}
}
