/*
 * Scripted cutscene that runs the shared Scene timeline in cuts, interleaving dialogue between two
 * chat characters with music changes, camera moves and spawned egg-bomb effects, then fades to
 * white and loads the next level. StepPlay is the main sequence. Side coroutines play the delayed
 * song and voice, handle the jump and splash, and spawn the flood of egg bombs in parallel.
 * Skipping stops all of this and loads the level after the next one instead.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class WaterfallScene : ChatScene
{
	public Scene scene;
	public FiloVoice filoVoice;

	public Transform filoContainer;

	public Transform jumpFocusTarget;
	
	public Transform asimovMoveTarget;
	public Transform asimov;
	public Animation dadClip;

	public SFX waterSplashSound;
	public SFX spawnEggSound;
	public SFX dadAppearSound;

	public AmbientProxy dadFloatAmbient;
	public SFX spawnEggAmbient;

	public SFXSet sound;

	public Song quakeSong;
	public Song song;

	public GameObject glowEffect;
	public Agent[] eggBombs;

	new void Awake ()
	{

		// Every preplaced egg bomb is handed back to the World before the scene starts, walking
		// the array from its last entry.
		int i = this.eggBombs.Length - 1;
		while (i >= 0) {
			
			World.current.DespawnAgent(this.eggBombs [i]);

			i--;
		}
	}

	private IEnumerator StepSpawnEggBombs (Vector3 position, int total, float rate)
	{
		int i = 0;

		while (i < total) {

			World.current.SpawnAgent (Family.FX_EGG_BOMB, position, Quaternion.identity);

			this.sound.Play (this.spawnEggSound);

			// Gap of 0.2 s plus up to rate seconds; with rate 0.1 that is 0.2–0.3 s per egg, so
			// 100 eggs take roughly 20–30 s.
			yield return new WaitForSeconds (0.2f + rate * UnityEngine.Random.value);

			i++;
		}
	}

	private IEnumerator StepPlaySong ()
	{
		// Delays the scene song until after the fade-out started in StepPlay.
		yield return new WaitForSeconds(2f);

		Turntable.shared.PlaySong (this.song);

		yield return new WaitForSeconds(1.5f);

		World.current.PlayVoice (this.filoVoice.surprised2);
	}

	private IEnumerator StepPlaySplashSound (Fargo fargo)
	{
		// Disabling the Fargo component and zeroing gravity and velocity leave the body to the
		// jump animation, which moves it under filoContainer.
		fargo.enabled = false;
		fargo.body.parent = this.filoContainer;
		fargo.gravity = 0f;		
		fargo.velocity = Vector3.zero;
		fargo.FaceRight();
		fargo.sound.Play (fargo.jumpSound);

		// Play jump animation
		animation.Play("waterfall-jump");
		animation.CrossFadeQueued("waterfall-jump-idle");

		// Wait until fargo hit the ocean
		while (fargo.body.position.y >= 4.5f) {
			yield return null;
		}


		this.sound.Play (this.waterSplashSound);

		fargo.costume.clip.CrossFade ("sleep");
	}

	public override IEnumerator StepPlay ()
	{
		ChatBooth chat = World.current.chat;
		World world = World.current;

		yield return chat.BeginScene (this);

		Fargo filo = world.fargo;
		filo.StartManualControl ();

		// Fades out whatever music came from the previous scene.
		Turntable.shared.FadeOut ();

		ChatCharacter filoChat = chat.SpawnChatCharacter (SoManyMe.Character.FILO, ChatAnchor.BottomLeft);
		ChatCharacter asimovChat = chat.SpawnChatCharacter (SoManyMe.Character.ASIMOV, ChatAnchor.BottomRight);

		// Shown under a generic label until Asimov introduces himself, when his real name replaces
		// it.
		asimovChat.speakerLabel.text = Localized.Text("Spirit");

		// Start song
		StartCoroutine(this.StepPlaySong());

		yield return scene.PlayToCut ();

		this.sound.Play (this.dadAppearSound);
		this.dadFloatAmbient.Play ();

		// Not awaited: the next cut plays while the panic emoticon appears, and the IsPlaying loop
		// below waits for it to end.
		this.scene.PlayToCut ();

		yield return new WaitForSeconds(0.1f);

		world.SpawnEmoticon(Family.EMOTICON_PANIC, filo, Vector3.up, 1f);

		while(this.scene.IsPlaying ()) {
			yield return null;
		}

		yield return filoChat.Say(Localized.Text("Aaah! G-gh-ghost!"));
		yield return asimovChat.Say(Localized.Text("Ghost?! Where? Oh, me!\nNo, no, dear boy.\nI'm not a ghost."));
		yield return asimovChat.Say(Localized.Text("My name is Asimov\nand I'm no mere phantasm."));

		asimovChat.speakerLabel.text = SoManyMe.Character.GetName (SoManyMe.Character.ASIMOV);
		
		yield return asimovChat.Say(Localized.Text("I am the essence of a world long forgotten."));

		filo.Jump ();

		yield return filoChat.Say(Localized.Text("This sounds like a familiar introduction... Is the world in danger? Am I the only one who can save it?"));
		yield return asimovChat.Say(Localized.Text("Um... well, yes, actually.\nBut--"));
		yield return filoChat.Say(Localized.Text("How cliche! Though, it's also super exciting! Let's go!"), this.filoVoice.happy);

		yield return filoChat.HideCharacter ();
		yield return asimovChat.HideCharacter ();

		yield return scene.PlayToCut ();

		Fargo fargo = world.fargo;

		// Runs alongside the camera flight and Asimov's move below.
		StartCoroutine(StepPlaySplashSound(fargo));

		Camcorder camera = World.camera;
		camera.EndControlCamera ();
		camera.FlyTo (jumpFocusTarget, 1f);

		float timer = 0f;
		while (true) {
			timer += Time.deltaTime;

			float progress = Mathf.Clamp01(timer / 2f);

			// Lerps from the current position each frame, so the move eases out; progress reaches
			// 1 after 2 scaled seconds and lands it exactly on the target.
			asimov.position = Vector3.Lerp(this.asimov.position, this.asimovMoveTarget.position, progress);

			if (progress >= 1f) {
				break;
			}
			yield return null;
		}

		yield return new WaitForSeconds(0.46f);

		yield return asimovChat.Say (Localized.Text("Wait! I haven't told you about [green]the Ark Seeds[-] and [cyan]the Transmuter Fruit[-] and [red]Cloud-9[-]..."));

		asimovChat.HideChatBalloon ();

		yield return new WaitForSeconds(1f);

		SMMTools.SetActive (glowEffect, true);
		fargo.costume.clip.CrossFade ("sleep");

		// Play quake music
		Turntable.shared.PlaySong (quakeSong);

		// Scales every shake below: 0.06, 0.09, 0.15, 0.24, then 0.3 twice.
		float factor = 0.3f;

		// Shake and spawn eggbombs
		camera.Shake (0.2f * factor);
		yield return new WaitForSeconds (1f);

		camera.Shake (0.3f * factor);
		yield return new WaitForSeconds (1f);

		camera.Shake (0.5f * factor);

		// Position captured once, so every egg, including the 100 below, spawns where Filo stands
		// at this moment.
		Vector3 filoPos = filo.body.position;

		world.SpawnAgent (Family.FX_EGG_BOMB, filoPos, Quaternion.identity);

		this.sound.Play (this.spawnEggSound);

		yield return new WaitForSeconds (1f);

		camera.Shake (0.8f * factor);

		world.SpawnAgent (Family.FX_EGG_BOMB, filoPos, Quaternion.identity);

		this.sound.Play (this.spawnEggSound);

		yield return new WaitForSeconds (0.5f);

		camera.Shake (1f * factor);

		world.SpawnAgent (Family.FX_EGG_BOMB, filoPos, Quaternion.identity);

		this.sound.Play (this.spawnEggSound);

		yield return new WaitForSeconds (0.2f);

		camera.Shake (1f * factor);

		// Play eggbomb ambiance
		TurntableSFXSet eggAmbiance = Turntable.shared.PlaySound (this.spawnEggAmbient);
		// Ambient loop for the egg flood; it fades in while StepSpawnEggBombs runs in parallel.
		eggAmbiance.FadeIn (1f);

		// Spawn 100 eggs
		StartCoroutine(StepSpawnEggBombs(filoPos, 100, 0.1f));

		yield return new WaitForSeconds(0.5f);

		yield return asimovChat.Say(Localized.Text("Sigh...\nOh well, I'm sure he'll\nfigure it out."));
		asimovChat.HideCharacter ();
		filoChat.HideCharacter ();

		yield return new WaitForSeconds(1.5f);

		this.dadClip.CrossFade ("disappear");
		this.dadFloatAmbient.Stop ();

		yield return new WaitForSeconds (1f);

		eggAmbiance.FadeOut(1f);
		// Fades over 1 s, and the set is deactivated after 3 s.
		eggAmbiance.StopAllSounds(3f);

		// The curtain starts as transparent white, so FadeTo raises alpha to a white-out over 0.8
		// s.
		World.current.curtain.SetColor (new Color (1f, 1f, 1f, 0f));

		yield return world.curtain.FadeTo (1f, 0.8f);

		Application.LoadLevel(Application.loadedLevel + 1);
		// Also ends side coroutines still running here, such as the egg spawner.
		StopAllCoroutines();
	}

	public override void OnSkipScene ()
	{
		Turntable.shared.StopAllSounds ();

		StopAllCoroutines();

		// Loads two levels ahead, skipping the level that StepPlay's normal ending would load.
		Application.LoadLevel(Application.loadedLevel + 2);
	}

}
