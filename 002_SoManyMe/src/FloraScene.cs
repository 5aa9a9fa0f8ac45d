/*
 * Runs the cutscene where the crying girl is found and then carried off by the Doombloom boss, and
 * hands over to the boss fight. Start records Flora's spot and despawns her, and StepPlay respawns
 * her there when the scene begins. The dialogue adds Brainy and Sturdy lines only when those
 * Fargos exist. The scene waits until the Doombloom's hand reaches Flora, swaps her for the figure
 * on the boss, and starts StepStartBattle. OnSkipScene clears the scene state, respawns the family
 * near the arena and runs the same StepStartBattle, so both paths end at the same battle start.
 */
using UnityEngine;
using System.Collections;

public class FloraScene : ChatScene
{
    public Transform focusTarget;
	public Transform focusTarget2;
	public Transform focusTarget3;
	public Transform focusTarget4;
	public GameObject patrolSign;
	public Flora flora;
	
	public Transform doombloom;
	public Animation doombloomClip;
	public GameObject flooraOnDoombloom;
	public float doombloomVineStabSpeed;
	
	public SFX marimbaSound;
	public SFX fanfareSound;
	public SFX kidnapSound;
	public SFX filoAGirl;
	public SFX meAGirl;
	public SFX brainyAGirl;
	public SFX sturdyAGirl;
	
	public SFXSet sound;
	public BrainyVoice brainyVoice;
	public FiloVoice filoVoice;
	public SturdyVoice sturdyVoice;
	public FloraVoice floraVoice;
	
	public Song bossSong;
	
	/// <summary>
	/// Flora's starting position, captured in Start before she is despawned; StepPlay spawns a new
	/// Flora here.
	/// </summary>
	private Vector3 mFloraPoint;
	
	public Doombloom boss;
	
	/// <summary>
	/// Removes the Flora placed in the scene so she is absent until the cutscene spawns her; flora
	/// being null is what tells StepPlay to respawn.
	/// </summary>
	void Start ()
	{
		mFloraPoint = flora.body.position;
		World.current.DespawnAgent(flora);
		flora = null;
	}
	
	override public IEnumerator StepPlay ()
	{
		// The checkpoint is saved before anything else, so a failure or reload lands the player at
		// x = 58.
		World.current.SaveCheckpoint(new Vector3(58, 0, 0));
		
		if (flora == null)
		{
			flora = World.current.SpawnAgent(Family.FLORA, mFloraPoint, Quaternion.identity) as Flora;
		}
		
		ChatBooth chat = World.current.chat;
		yield return chat.BeginScene(this);

		Camcorder camera = World.camera;
		
		SMMTools.SetActive(patrolSign, false);
		
		flora.StartManualControl();
		yield return new WaitForSeconds(0.5f);
		
		Fargo filo = World.current.FindFargo(SoManyMe.Character.FILO);
		Fargo me = World.current.FindFargo(SoManyMe.Character.ME_TOO);
		
		ChatCharacter filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, ChatAnchor.BottomLeft);
		ChatCharacter girlChat = chat.SpawnChatCharacter(SoManyMe.Character.FLORA_HIDDEN, ChatAnchor.BottomRight);
		
		girlChat.speakerLabel.text = "???";
		
		// The camera target is shifted left of Flora by the view's width offset: size divided by
		// screen height times screen width, e.g. size 5 on 1920x1080 gives 8.89, so x = Flora x -
		// 9.07; z is set to -size.
		float size = World.camera.size;
		float sizeInWidth = size / Screen.height * Screen.width;
		Vector3 p = focusTarget4.position;
		p.x = flora.body.position.x - sizeInWidth - 0.18f;
		p.z = -size;
		focusTarget4.position = p;
		camera.FlyTo(focusTarget4, 2);
		
		// The current leader walks to x = 58 and is released, and then Filo is made leader for the
		// rest of the scene.
		Fargo player = World.current.fargo;
		player.StartManualControl();
		yield return player.WalkTo(58);
		player.FaceRight();
		yield return new WaitForSeconds(1.5f);
		player.StopManualControl();
		
		World.current.ChangeFargoLeader(filo);
		filo.StartManualControl();
		
		filo.FaceRight();
		
		Turntable.shared.FadeOut();
		yield return girlChat.Say(Localized.Text("Boo... hoo... hoo...bfffftttt!\nOh, woe is me! I'll never feel\nthe light of day on my skin."), floraVoice.cry);
		yield return girlChat.Say(Localized.Text("Never again will my beauty\ngrace the world.\nWAAAAAAAAAAAAAAAAAAAA........."));
		girlChat.HideChatBalloon();
		
		yield return flora.Jump();
		yield return flora.Jump();
		
		girlChat.HideCharacter();
		
		camera.FlyTo(focusTarget3, 2);
		yield return new WaitForSeconds(0.5f);
		
		me.StartManualControl();
		yield return me.WalkTo(56.5f);
		me.FaceRight();
		filo.FaceLeft();
		
		ChatCharacter meChat = chat.SpawnChatCharacter(SoManyMe.Character.ME_TOO, ChatAnchor.BottomLeft);
		yield return meChat.Say(Localized.Text("What is that awful sound?!"), filoVoice.curious2);
		
		// Brainy and Sturdy may not have been found yet; Unity's object bool test skips their
		// lines when FindFargo returned nothing.
		Fargo brainy = World.current.FindFargo(SoManyMe.Character.BRAINY_ME);
		if (brainy)
		{
			yield return meChat.HideCharacter();
			
			brainy.StartManualControl();
			yield return brainy.WalkTo(59.5f);
			brainy.FaceLeft();
			filo.FaceRight();
			
			ChatCharacter brainyChat = chat.SpawnChatCharacter(SoManyMe.Character.BRAINY_ME, ChatAnchor.BottomRight);
			yield return brainyChat.Say(Localized.Text("Some kind of monster?!"), brainyVoice.angry);
			brainyChat.HideCharacter();
		}
		
		filo.FaceLeft();
		me.Jump();
		yield return meChat.Say(Localized.Text("I bet it's another ghost."), filoVoice.regret);
		meChat.HideCharacter();
		
		Fargo sturdy = World.current.FindFargo(SoManyMe.Character.STURDY_ME);
		if (sturdy)
		{
			if (brainy)
			{
				// Not awaited, so Brainy walks toward Filo while Sturdy jumps in.
				brainy.WalkTo(filo.transform.position.x);
			}
			
			sturdy.StartManualControl();
			yield return sturdy.JumpTo(new Vector3(59.5f, sturdy.transform.position.y, 0));
			sturdy.FaceLeft();
			filo.FaceRight();
			
			ChatCharacter sturdyChat = chat.SpawnChatCharacter(SoManyMe.Character.STURDY_ME, ChatAnchor.BottomRight);
			yield return sturdyChat.Say(Localized.Text("Whatever it is, let's smash it!"), sturdyVoice.happy);
			sturdyChat.HideCharacter();
		}
		
		camera.FlyTo(focusTarget4, 2);
		filo.Jump(1);
		yield return filoChat.Say(Localized.Text("Shhhhhh... it'll hear us!"));
		filoChat.HideCharacter();
		
		if (sturdy)
		{
			sturdy.FaceRight();
		}
		
		sound.Play(marimbaSound);
		yield return flora.WalkTo(68.5f);
		yield return new WaitForSeconds(1f);
		
		camera.FlyTo(focusTarget3, 2);
		yield return new WaitForSeconds(0.5f);
		
		if (sturdy)
		{
			sturdy.FaceLeft();
		}
		
		// The label is changed to a combined speaker, and Print rewrites the balloon in three
		// growing stages with timed waits between them.
		filoChat.speakerLabel.text = Localized.Text("Filo & Me");
		filoChat.Print(Localized.Text("AAAAAAAAAAAAAAAAAAAHHHH!"));
		sound.Play(fanfareSound);
		
		yield return new WaitForSeconds(0.5f);
		if (me)
		{
			filo.FaceLeft();
		}
		yield return new WaitForSeconds(0.5f);
		
		filoChat.Print(Localized.Text("AAAAAAAAAAAAAAAAAAAHHHH!\n........"));
		yield return new WaitForSeconds(0.3f);
		if (me)
		{
			// These walks are not awaited, so the crowd gathers around Filo while the scream keeps
			// printing.
			me.WalkTo(filo.transform.position.x);
		}
		filo.FaceRight();
		yield return new WaitForSeconds(0.4f);
		
		filoChat.Print(Localized.Text("AAAAAAAAAAAAAAAAAAAHHHH!\n........\n.................."));
		yield return new WaitForSeconds(0.5f);
		if (sturdy)
		{
			sturdy.WalkTo(filo.transform.position.x);
		}
		yield return new WaitForSeconds(0.8f);
		// Filo's sound always plays; each other sound plays only for a character who is present.
		sound.Play(filoAGirl);
		if (me)
		{
			sound.Play(meAGirl);
		}
		
		if (sturdy)
		{
			sound.Play(sturdyAGirl);
		}
		
		if (brainy)
		{
			sound.Play(brainyAGirl);
		}
		
		yield return filoChat.Say(Localized.Text("IT'S A GIRL!!!!!"));
		filoChat.HideCharacter();
		camera.FlyTo(focusTarget, 2);
		
		// All Fargo controls are restored and then Filo alone is taken back under manual control
		// for the next walk.
		World.current.RestoreFargoControls();
		filo.StartManualControl();
		
		yield return filo.WalkTo(59);
		
		// The checkpoint moves forward to (66.5, 5) before Filo jumps onto the ledge toward the
		// girl.
		World.current.SaveCheckpoint(new Vector3(66.5f, 5, 0));
		yield return filo.JumpTo(new Vector3(62, 2));
		filo.WalkTo(64.5f);
		
		// The girl's chat character was hidden earlier, so it is spawned again and given a new
		// label.
		girlChat = chat.SpawnChatCharacter(SoManyMe.Character.FLORA_HIDDEN, ChatAnchor.BottomRight);
		girlChat.speakerLabel.text = Localized.Text("GIRL!!");
		
		flora.Jump();
		
		yield return girlChat.Say(Localized.Text("Huh... sniff...sniff...\noh, hello! Are you lost too?"), floraVoice.cry2);
		yield return girlChat.Say(Localized.Text("I wandered into these caves,\nand now I can't find my way out.\nI was so scared."));
		girlChat.HideCharacter();
		
		// Resets Filo's label to his own name after the combined label set for the scream.
		filoChat.speakerLabel.text = SoManyMe.Character.GetName(SoManyMe.Character.FILO);
		yield return filoChat.Say(Localized.Text("Not to worry, Miss,\nwe'll help you get out.\nEverything's going to be just fine."));
		filoChat.HideChatBalloon();
		
		yield return new WaitForSeconds(0.2f);
		// The Doombloom is shown at Flora's body position, with the vine-stab clip speed taken
		// from doombloomVineStabSpeed.
		SMMTools.SetActive(doombloom.gameObject, true);
		doombloomClip["vine-stab"].normalizedSpeed = doombloomVineStabSpeed;
		doombloom.position = flora.body.position;
		yield return new WaitForSeconds(0.3f);
		filoChat.HideCharacter();
		
		// Blocks until the stab hand reaches Flora; the kidnap only starts after that contact.
		yield return StartCoroutine(StepWaitUntilDoombloomGrabTarget(flora.transform));
		
		sound.Play(kidnapSound);
		// Flora is despawned and nulled, so OnSkipScene will not try to despawn her a second time,
		// and the figure on the boss takes her place.
		World.current.DespawnAgent(flora);
		flora = null;
		SMMTools.SetActive(flooraOnDoombloom, true);
		SMMTools.SetActive(boss.gameObject, true);
		
		Turntable.shared.PlaySong(bossSong);
		
		World.current.SpawnEmoticon(Family.EMOTICON_ANGRY, filo);
		// A shake of 1 is started and set back to 0 after 0.3 s.
		camera.Shake(1.0f);
		
		yield return new WaitForSeconds(0.3f);
		camera.Shake(0);
		
		yield return girlChat.Say(Localized.Text("Eeeeeeeeeek!\nHELP!!\n[red]H-E-L-PPPPPP[-]!"), floraVoice.scream);
		girlChat.HideCharacter();
		
		yield return new WaitForSeconds(1.0f);
		yield return filo.WalkTo(64.5f);
		
		SMMTools.SetActive(doombloom.gameObject, false);
		
		camera.FlyTo(focusTarget2, 2.5f);
		yield return new WaitForSeconds(1);
		World.current.PlayVoice(floraVoice.scared);
		// The battle intro runs as a separate coroutine and StepPlay ends here.
		StartCoroutine(StepStartBattle());
	}

	/// <summary>
	/// Shared battle intro for both the full scene and a skip: it shows the boss, walks the leader
	/// across the platforms to x = 83, ends the chat scene, and only then starts the boss.
	/// </summary>
	IEnumerator StepStartBattle ()
	{
		// The intro starts one frame after being launched.
		yield return null;
		
		SMMTools.SetActive(boss.gameObject, true);	
		World.camera.FlyTo(focusTarget2, 2.5f);
		
		Fargo filo = World.current.fargo;
		
		filo.StartManualControl();
		yield return filo.WalkTo(71);
		yield return filo.JumpTo(new Vector3(74, 3.5f));
		yield return filo.WalkTo(78);
		yield return filo.JumpTo(new Vector3(81, 5));
		yield return filo.WalkTo(83);
		
		filo.StopManualControl();
		World.camera.Resume();
		yield return World.current.chat.EndScene();
		
		boss.Play();
	}
	
	/// <summary>
	/// Polls once per frame until the hand is close to the victim in the x-y plane; sqrMagnitude
	/// &lt; 2 means a distance under about 1.41, and z is ignored. There is no timeout.
	/// </summary>
	IEnumerator StepWaitUntilDoombloomGrabTarget (Transform victim)
	{
		Transform stabHand = flooraOnDoombloom.transform;
		while (true)
		{
			Vector3 d = stabHand.position - victim.position;
			d.z = 0;
			if (d.sqrMagnitude < 2.0f)
			{
				break;
			}
			yield return null;
		}
	}
	
	/// <summary>
	/// Stops the scene's coroutines, clears any spawned Flora, the shake and the Doombloom, starts
	/// the boss song, then respawns the Fargo family at (71, 1, 0) and runs StepStartBattle.
	/// </summary>
	override public void OnSkipScene ()
	{
		StopAllCoroutines();
		base.OnSkipScene();
		
		if (flora != null)
		{
			World.current.DespawnAgent(flora);
			flora = null;
		}
		World.camera.Shake(0);
		Turntable.shared.PlaySong(bossSong);
		SMMTools.SetActive(doombloom.gameObject, false);
		World.current.RestoreFargoControls();
		World.current.DespawnFargoFamily();
		World.current.SpawnFargoFamily(new Vector3(71, 1, 0));
		StartCoroutine(StepStartBattle());
	}
}
