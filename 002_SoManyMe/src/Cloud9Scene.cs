/*
 * Plays a one-time cutscene. The party walks up to a seed egg and talks, then a commando jumps in,
 * shoots the egg into an egg-bomb effect and confronts them before control returns. StepPlay
 * drives the whole sequence as a coroutine and waits on each walk, jump and dialogue line it
 * yields on. It ends by recording the CLOUD9 story in the profile and committing it. OnSkipScene
 * stops that coroutine wherever it is and applies the same end state directly. Because both paths
 * earn the story, later plays exit at the first check unless debug is set.
 */
using UnityEngine;
using System.Collections;

public class Cloud9Scene : ChatScene {
	
	public bool debug;
	public Commando commando;
	public GameObject seedEgg;
	
	public Transform camTarget1;
	public Transform camTarget2;
	
	public FiloVoice filoVoice;
	public BrainyVoice brainyVoice;
	public SturdyVoice sturdyVoice;
	public Cloud9Voice cloud9Voice;
	
	public GameObject patrolSign;
	
	public SFX eggDestroyedSound;
	public SFXSet sound;
	
	public override IEnumerator StepPlay() {
		// Unless debug is set, a profile that has already earned CLOUD9 leaves at once, so the
		// scene plays only once per profile.
		if (!debug && SoManyMe.Preference.profile.HasEarnStory(SoManyMe.Story.CLOUD9)) {
			yield break;
		}
		
		World world = World.current;
		ChatBooth chat = world.chat;
		
		yield return chat.BeginScene(this);
		
		// The egg is visible only during this scene; it is deactivated again when it explodes or
		// when the scene is skipped.
		SMMTools.SetActive(seedEgg, true);
		
		Camcorder camera = Camcorder.current;
		camera.FlyTo(camTarget1, 1.0f);
		
		Fargo player = world.fargo;
		player.StartManualControl();
		// Yielding on the player's WalkTo waits for arrival. The commando's WalkTo below is not
		// yielded, so the commando keeps walking while the script moves on.
		yield return player.WalkTo(46);
		yield return new WaitForSeconds(0.4f);
		commando.StartManualControl();
		commando.WalkTo(67);
		
		Fargo brainy = world.FindFargo(SoManyMe.Character.BRAINY_ME);
		// From here Filo is made leader and held under manual control, along with Brainy, for the
		// staged moves that follow.
		player.StopManualControl();
		yield return new WaitForSeconds(1f);
		Fargo filo = world.FindFargo(SoManyMe.Character.FILO);
		world.ChangeFargoLeader(filo);
		filo.StartManualControl();
		brainy.StartManualControl();
		yield return brainy.WalkTo(48);
		brainy.Jump();
		
		ChatCharacter brainyChat = chat.SpawnChatCharacter(SoManyMe.Character.BRAINY_ME,
														   ChatAnchor.BottomLeft);
		yield return brainyChat.Say(Localized.Text("Hey, look over there!\nIt's another one of those [green]Seeds[-] [purple]Asimov[-] told you to collect."),
									brainyVoice.happy);
		
		// leftChat and rightChat hold the portrait currently shown on each side, so it can be
		// hidden before the next speaker appears there; null means that side is empty.
		ChatCharacter leftChat = brainyChat;
		ChatCharacter rightChat = null;
		
		// The Me Too and Sturdy exchanges run only when FindFargo returns those characters. Each
		// later hide checks for null, so the portrait bookkeeping stays consistent whichever of
		// them are present.
		Fargo me = world.FindFargo(SoManyMe.Character.ME_TOO);
		if (me != null) {
			me.StartManualControl();
			yield return me.JumpTo(new Vector3(50, 48.5f, 0));
			me.FaceTo(new Vector3(48, 0, 0));
			
			ChatCharacter meChat = chat.SpawnChatCharacter(SoManyMe.Character.ME_TOO,
														   ChatAnchor.BottomRight);
			yield return meChat.Say(Localized.Text("I've been wondering about that. How is it possible for a ghost to even have a child?"),
									filoVoice.curious);
			rightChat = meChat;
		}
		
		if (leftChat != null) {
			yield return leftChat.HideCharacter();
			leftChat = null;
		}
		
		Fargo sturdy = world.FindFargo(SoManyMe.Character.STURDY_ME);
		if (sturdy != null) {
			sturdy.StartManualControl();
			sturdy.FaceTo(new Vector3(44, 0, 0));
			yield return sturdy.WalkTo(44);
			sturdy.FaceTo(new Vector3(46, 0, 0));
			ChatCharacter sturdyChat = chat.SpawnChatCharacter(SoManyMe.Character.STURDY_ME,
															   ChatAnchor.BottomLeft);
			yield return sturdyChat.Say(Localized.Text("Don't you know anything? You see, when a man ghost and a woman ghost--"),
										sturdyVoice.ooh);
			leftChat = sturdyChat;
		}
		
		if (rightChat != null) {
			yield return rightChat.HideCharacter();
			rightChat = null;
		}
		
		filo.StartManualControl();
		filo.Jump();
		ChatCharacter filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO,
														 ChatAnchor.BottomRight);
		yield return filoChat.Say(Localized.Text("We don't have time for this."));
		
		if (leftChat != null) {
			yield return leftChat.HideCharacter();
			leftChat = null;
		}

		yield return filoChat.Say(Localized.Text("Besides, the last thing I want\nis to end up with more [green]Me[-].\nLet's just get—"));
		// This hide is not yielded, so the camera flight and the commando's jump start while the
		// portrait is still going away.
		filoChat.HideCharacter();
		
		// Cloud-9 spawn
		camera.FlyTo(camTarget2, 2.0f);
		SMMTools.SetActive(patrolSign, false);
		yield return commando.JumpTo(new Vector3(62, 44, 0));
		filo.WalkTo(50);
		// Every fargo in the list, Filo included, is sent toward x 50 without waiting, so they
		// move while the commando fires.
		for (int i=world.mFargos.Count-1; i>=0; --i) {
			world.mFargos[i].WalkTo(50);
		}
		
		yield return new WaitForSeconds(0.2f);
		commando.FireOneShot();
		
		yield return new WaitForSeconds(0.2f);
		// The egg-bomb effect spawns at the egg's position just before the egg is deactivated, so
		// the explosion appears to replace it.
		world.SpawnAgent(Family.FX_EGG_BOMB,
						 seedEgg.transform.position,
						 Quaternion.identity);
		SMMTools.SetActive(seedEgg, false);
		sound.Play(eggDestroyedSound);
		commando.FireOneShot();
		
		yield return new WaitForSeconds(0.5f);
		
		ChatCharacter squadChat = chat.SpawnChatCharacter(SoManyMe.Character.COMMANDO,
														  ChatAnchor.BottomRight);
		yield return squadChat.Say(Localized.Text("HALT!"),
								   cloud9Voice.halt);
		yield return squadChat.Say(Localized.Text("Organism [green]Filo[-], by order of The Commander ..."));
		yield return squadChat.Say(Localized.Text("... you are to surrender and remit yourself... er, selves, to our custody immediately."),
								   cloud9Voice.threaten);
		// Fargo controls are restored here while the remaining dialogue still plays. The commando
		// stays under manual control until just before EndScene.
		world.RestoreFargoControls();
		
		filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, ChatAnchor.BottomLeft);
		yield return filoChat.Say(Localized.Text("Wait... What?! Why? We haven't done anything!"),
								  filoVoice.angry);
		filoChat.HideCharacter();
		yield return squadChat.Say(Localized.Text("You are charged with unauthorized... well, uh, unlawful... umm, that is, you see, unlicensed..."),
								   cloud9Voice.explain);
		yield return squadChat.Say(Localized.Text("aw, geez...\nYOU'RE UNDER ARREST, OKAY!\nSo just come quietly."),
								   cloud9Voice.pissed);
		squadChat.HideCharacter();
		
		yield return filoChat.Say(Localized.Text("This isn't fair! You can't do this."),
								  filoVoice.mischief);
		filoChat.HideCharacter();

		yield return squadChat.Say(Localized.Text("Can't I? We'll just have to see about that."),
								   cloud9Voice.threaten2);
		squadChat.HideCharacter();

		if (sturdy != null) {
			ChatCharacter sturdyChat = chat.SpawnChatCharacter(SoManyMe.Character.STURDY_ME,
															   ChatAnchor.BottomLeft);
			yield return sturdyChat.Say(Localized.Text("Awwww, yeah! Finally, some action!"),
										sturdyVoice.happy);
			sturdyChat.HideCharacter();
		}
		commando.StopManualControl();
		camera.Resume();
		yield return chat.EndScene();
		
		// The story is earned and committed only after EndScene. An interruption before this point
		// goes through OnSkipScene, which records the story itself.
		SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.CLOUD9);
		SoManyMe.Preference.profile.Commit();
	}
	
	/// <summary>
	/// StopAllCoroutines halts StepPlay at any point. The steps below then reach the same end state
	/// StepPlay would have: the camera resumes, controls come back, the commando is released, the
	/// egg is hidden without exploding and the story is saved. Watching and skipping therefore
	/// leave the profile the same.
	/// </summary>
	public override void OnSkipScene() {
		StopAllCoroutines();
		base.OnSkipScene();
		
		World world = World.current;
		World.camera.Resume();
		world.RestoreFargoControls();
		commando.StopManualControl();
		SMMTools.SetActive(seedEgg, false);
		
		SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.CLOUD9);
		SoManyMe.Preference.profile.Commit();
	}
}
