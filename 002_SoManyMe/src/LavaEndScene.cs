/*
 * Plays the scripted ending cutscene. The screen starts blocked by a white curtain. The island
 * sinks amid explosions while the camera pans away, then Flora cries in a chat. Filo answers from
 * far away, and the volcano erupts as the gang jumps to Flora. Runners appear and jump at random,
 * the camera glides to the moon, and the master volume fades out. A closing line is shown before
 * the home level loads. StepPlay drives the whole sequence, using helper coroutines that run
 * alongside it.
 */
using System.Collections;
using UnityEngine;

public class LavaEndScene : ChatScene {
	public Transform levelIsland;
	public Transform farBackground;
	public Transform nearTerrain;
	public Transform islandFocus;
	public Transform cameraFocus;

	public Transform volcanoFocus;
	public Transform gangFocus;
	public Transform filoFarAwayFocus;

	public Curtain curtain;
	public Flora flora;
	public GameObject[] floraFaces;
	public GameObject[] floraForeArms;
	public Animation volcanoClip;
	public Animation gangJumpToFloraClip;
	public ParticleSystem volcanoParticle;
	public ParticleSystem fireworkParticle;

	public Transform filoPlaceholder;
	public Transform brainyPlaceholder;
	public Transform sturdyPlaceholder;
	public Transform mePlaceholder;
	public Transform filoFarAway;

	public Transform moonChat;
	public Transform moonFocus;

	public ParticleSystem[] islandExplosions;
	public FargoEndRunner[] fargoLeftRunners;
	public FargoEndRunner[] fargoRightRunners;

	public SFXSet sound;
	public SFX explosionSound;
	public SFX shortQuake;
	public SFX earthQuakeLoop;
	public SFX filoHello;
	public SFX filoHappy;
	public SFX floraCry;
	public SFX floraCry2;
	public SFX floraExcited;
	public SFX fireworkSound;
	public SFX volcanoEruption;
	public SFX moonChatSound;
	public SFX meLandingSound;
	public SFX[] meRandomSound;
	public AmbientProxy loudLavaAmbient;

	/// <summary>
	/// Checked by every StepRandomJump loop. Set false before the jumping starts and true to end
	/// it.
	/// </summary>
	bool mStopJumping;

	void Awake() {
		// Starts the near terrain 8 units down. StepPlay later slides it back to its origin.
		nearTerrain.localPosition = new Vector3(0f, -8f);

		// block the screen at the beginning
		curtain.SetColor(Color.white);
		curtain.SetAlpha(1f);
		SMMTools.SetActive(curtain.gameObject, true);
	}

	/// <summary>
	/// Spawns the character's selected costume at the placeholder and makes it a child of the
	/// placeholder, 0.5 units below. It gets render queue 3000, layer 0 and the idle animation. A
	/// scale of (-1, 1, 1) mirrors the actor horizontally.
	/// </summary>
	CostumeController SpawnActor(Transform placeholder, int characterKey, Vector3 scale) {
		int chapter = World.current.chapterKey;
		int costume = SoManyMe.Preference.profile.GetCharacterCostume(characterKey);
		CostumeController controller = World.current.SpawnCostume(costume, 0, placeholder.position, Quaternion.identity);
		controller.body.parent = placeholder;
		controller.body.localPosition = new Vector3(0f, -0.5f, 0f);
		controller.body.localRotation = Quaternion.identity;
		controller.body.localScale = scale;
		controller.SetRenderQueue(3000);
		controller.SetLayer(0);
		controller.clip.Play("idle");
		return controller;
	}

	public void SetVisible(GameObject[] objects, bool value) {
		for (int i = objects.Length - 1; i >= 0; --i) {
			SMMTools.SetActive(objects[i], value);
		}
	}

	void Start() {
		// Play comes from ChatScene, and this class overrides StepPlay.
		Play();
	}

	IEnumerator StepPlayExplosions(float sec) {
		float timer = 0f;
		while (true) {
			sound.Play(explosionSound);
			var p = islandExplosions[Random.Range(0, islandExplosions.Length)];
			p.Play(true);
			// Each gap is 0.5 to 1.5 seconds. The loop stops once the gaps add up to sec, so the
			// last explosion can fall up to 1.5 seconds past it.
			float dt = Random.value + 0.5f;
			yield return new WaitForSeconds(dt);

			timer += dt;
			if (timer >= sec) {
				break;
			}
		}
	}

	IEnumerator StepSinkLevelIsland(Vector3 destination, float sec) {
		float timer = 0f;
		var start = levelIsland.localPosition;
		var end = destination;
		while (true) {
			float progress = Mathf.Clamp01(timer / sec);
			// Adds a jitter of up to 0.2 units each frame. Even the final frame keeps a random
			// offset, so the island does not rest exactly on its destination.
			var offset = Random.insideUnitCircle * 0.2f;
			levelIsland.localPosition = Vector3.Lerp(start, end, progress) + new Vector3(offset.x, offset.y);

			// The timer advances after the position is set, so the first frame uses progress 0.
			timer += Time.deltaTime;
			if (progress >= 1f) {
				break;
			}
			yield return null;
		}
	}

	IEnumerator StepMove(Transform item, Vector3 destination, float sec) {
		float timer = 0f;
		var start = item.localPosition;
		var end = destination;
		while (true) {
			float progress = Mathf.Clamp01(timer / sec);
			// Ease-out curve: at progress 0.5 the item has covered 0.75 of the distance.
			float cubic = 1 - (1 - progress) * (1 - progress);
			item.localPosition = Vector3.Lerp(start, end, cubic);

			timer += Time.deltaTime;
			if (progress >= 1f) {
				break;
			}
			yield return null;
		}
	}

	public void PlayMeLandingSound() {
		sound.Play(meLandingSound);
	}

	IEnumerator StepPlayFirework() {
		fireworkParticle.Play();
		
		yield return new WaitForSeconds(0.2f);
		sound.Play(fireworkSound);
		yield return new WaitForSeconds(0.2f);
		sound.Play(fireworkSound);
		yield return new WaitForSeconds(0.2f);
		sound.Play(fireworkSound);
		yield return new WaitForSeconds(0.2f);
		sound.Play(fireworkSound);
	}

	public override IEnumerator StepPlay() {
		// Filo keeps normal scale, and the other three actors are mirrored to face the other way.
		var filo = SpawnActor(filoPlaceholder, SoManyMe.Character.FILO, Vector3.one);
		var brainy = SpawnActor(brainyPlaceholder, SoManyMe.Character.BRAINY_ME, new Vector3(-1, 1, 1));
		var sturdy = SpawnActor(sturdyPlaceholder, SoManyMe.Character.STURDY_ME, new Vector3(-1, 1, 1));
		var me = SpawnActor(mePlaceholder, SoManyMe.Character.ME_TOO, new Vector3(-1, 1, 1));

		var chat = World.current.chat;
		var camera = Camcorder.current;

		flora.StartManualControl();
		SetVisible(floraFaces, false);
		flora.FaceLeft();

		yield return chat.BeginShortScene();
		yield return new WaitForSeconds(1f);

		curtain.FadeTo(0f, 4f);
		camera.FlyTo(islandFocus, 3f);
		camera.Shake(5f);
		sound.Play(earthQuakeLoop);
		sound.Play(shortQuake);
		loudLavaAmbient.Play();
		// Six explosion loops run side by side for about 7.5 seconds, overlapping the sinking
		// below.
		StartCoroutine(StepPlayExplosions(7.5f));
		StartCoroutine(StepPlayExplosions(7.5f));
		StartCoroutine(StepPlayExplosions(7.5f));
		StartCoroutine(StepPlayExplosions(7.5f));
		StartCoroutine(StepPlayExplosions(7.5f));
		StartCoroutine(StepPlayExplosions(7.5f));
		// The first two sinks head for the local origin, so an island already there only shakes
		// for 2 seconds each time. The third step lowers it to y -4, and the last, which is not
		// awaited, lowers it to y -12 over 3 seconds.
		yield return StartCoroutine(StepSinkLevelIsland(Vector3.zero, 2f));
		sound.Play(volcanoEruption);
		yield return StartCoroutine(StepSinkLevelIsland(Vector3.zero, 2f));
		sound.Play(volcanoEruption);
		yield return StartCoroutine(StepSinkLevelIsland(new Vector3(0f, -4f), 1.5f));
		StartCoroutine(StepSinkLevelIsland(new Vector3(0f, -12f), 3f));
		sound.Play(volcanoEruption);
		camera.Shake(3f);

		// cameraFocus starts at the island. StepMove then slides it to (14.5, 1, -4) over 6
		// seconds while the camera flies to it. That coroutine runs on the camera component, so it
		// belongs to that object.
		cameraFocus.position = islandFocus.position;
		camera.FlyTo(cameraFocus, 3f);
		camera.StartCoroutine(StepMove(cameraFocus, new Vector3(14.5f, 1f, -4f), 6f));
		StartCoroutine(StepMove(farBackground, Vector3.zero, 4f));
		StartCoroutine(StepMove(nearTerrain, Vector3.zero, 4f));
		
		loudLavaAmbient.Stop();

		yield return new WaitForSeconds(3f);
		flora.FaceRight();
		SetVisible(floraFaces, true);
		SetVisible(floraForeArms, true);
		flora.clip.CrossFade("Cry");

		yield return chat.EndShortScene();

		yield return chat.BeginScene();

		ChatCharacter floraChat = chat.SpawnChatCharacter(SoManyMe.Character.FLORA, ChatAnchor.BottomLeft);
		yield return floraChat.Say(Localized.Text("Oh no! Sob... you brave little creatures... sob... sob."), floraCry);
		yield return floraChat.Say(Localized.Text("I don't think I want to adventure anymore."));
		yield return floraChat.Say(Localized.Text("I'll... sniff... never forget you, [green]Filo![-]"), floraCry);
		floraChat.HideCharacter();

		camera.FlyTo(filoFarAwayFocus, 5f);
		yield return chat.Say(filoFarAway, Localized.Text("!!!!"), filoHello);
		yield return chat.Say(filoFarAway, Localized.Text("You finally got my name right!!!!"), filoHappy);
		chat.topBalloon.HideBalloon();

		camera.Shake(3f);
		camera.FlyTo(volcanoFocus, 2f);
		yield return new WaitForSeconds(1f);

		loudLavaAmbient.Play();
		StartCoroutine(StepPlayFirework());
		camera.Shake(8f);
		yield return new WaitForSeconds(0.5f);
		sound.Play(shortQuake);
		volcanoClip.CrossFade("Boom!");
		volcanoClip.CrossFadeQueued("Default Take");
		yield return new WaitForSeconds(0.5f);
		sound.Play(volcanoEruption);
		volcanoParticle.Play(true);
		yield return new WaitForSeconds(0.5f);
		sound.Play(volcanoEruption);
		gangJumpToFloraClip.Play();
		sound.Play(filoHappy);
		yield return new WaitForSeconds(0.5f);
		volcanoParticle.Stop(true);
		camera.Shake(3f);
		yield return new WaitForSeconds(0.1f);
		// WaitForSeconds counts scaled time, so at a time scale of 0.3 this 0.4-second wait lasts
		// about 1.33 real seconds of slow motion.
		Time.timeScale = 0.3f;
		yield return new WaitForSeconds(0.4f);
		Time.timeScale = 1f;
		camera.Shake(0f);
		loudLavaAmbient.Stop();
		
		// The quake loop is stopped only here. OnSkipScene also stops it when the scene is skipped
		// before this point.
		sound.Stop(earthQuakeLoop);
		camera.FlyTo(gangFocus, 5f);

		for (int i = fargoLeftRunners.Length - 1; i >= 0; --i) {
			SMMTools.SetActive(fargoLeftRunners[i].gameObject, true);
			// Each runner gets a value 1.5 apart plus up to 0.3 of random jitter: the left ones
			// count up from 0.5, the right ones count down from 28.
			StartCoroutine(fargoLeftRunners[i].EndingWalkTo(0.5f + i * 1.5f + Random.value * 0.3f));
		}
		for (int i = fargoRightRunners.Length - 1; i >= 0; --i) {
			SMMTools.SetActive(fargoRightRunners[i].gameObject, true);
			StartCoroutine(fargoRightRunners[i].EndingWalkTo(28f - i * 1.5f + Random.value * 0.3f));
		}

		yield return new WaitForSeconds(1f);
		SetVisible(floraForeArms, false);
		flora.clip.Blend("Cry", 0f);
		yield return new WaitForSeconds(0.5f);
		flora.FaceLeft();
		yield return new WaitForSeconds(0.5f);
		flora.FaceRight();
		yield return new WaitForSeconds(0.5f);
		flora.FaceLeft();
		// Waits for the first jump only. The second jump starts while the chat opens.
		yield return flora.Jump();
		flora.Jump();

		ChatCharacter floraChat2 = chat.SpawnChatCharacter(SoManyMe.Character.FLORA, ChatAnchor.BottomRight);
		yield return floraChat2.Say(Localized.Text("FILO! You're alive!"), floraExcited);
		yield return floraChat2.Say(Localized.Text("And there's so many of you!"));
		floraChat2.HideChatBalloon();

		ChatCharacter filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, ChatAnchor.BottomLeft);
		yield return filoChat.Say(Localized.Text("Well, the world wouldn't be the same without a little more of Me in it."), filoHappy);
		floraChat2.HideCharacter();

		sound.Play(filoHappy);
		World.current.SpawnEmoticon(Family.EMOTICON_ME, filo.body.position + Vector3.up * 1.5f, 1f);

		yield return new WaitForSeconds(0.5f);
		mStopJumping = false;
		StartCoroutine(StepRandomJump(fargoLeftRunners));
		yield return new WaitForSeconds(0.2f);
		StartCoroutine(StepRandomJump(fargoRightRunners));
		yield return new WaitForSeconds(3f);

		World.camera.BeginControlCamera();
		StartCoroutine(StepLerpCamera(moonFocus.position, 8f));
		StartCoroutine(StepHideFiloChat(filoChat, 3f));
		byte start = SoManyMe.Preference.config.audioVolume;
		// Removes one volume point every 6 / start seconds, so the fade takes about 6 seconds
		// whatever the starting level. For example, with start 100 each point takes 0.06 seconds.
		float amountPerPoint = 6f / start;
		float count = 0f;
		byte fading = start;
		while (true) {
			count += Time.deltaTime;
			if (count >= amountPerPoint) {
				count = 0;
				--fading;
				World.current.audioPool.SetMasterVolume(fading);
			}
			// The volume is set again every frame, not only when it changes.
			World.current.audioPool.SetMasterVolume(fading);
			if (fading == 0) {
				break;
			}
			yield return null;
		}
		Bridge.shared.StopAllAmbient();

		yield return new WaitForSeconds(0.5f);
		// Ends both jump loops, and the 0.5-second wait lets their final wait run out.
		mStopJumping = true;
		yield return new WaitForSeconds(0.5f);

		// Restores the user's volume after the ambient sound has stopped, so the moon line plays
		// at the normal level.
		World.current.audioPool.SetMasterVolume(start);

		Vector3 pos = chat.topBalloon.body.localPosition;
		// Lowers the top balloon by 450 local units for the moon's line.
		pos.y -= 450;
		chat.topBalloon.body.localPosition = pos;

		sound.Play(moonChatSound);
		yield return chat.Say(moonChat, Localized.Text("Thank you for playing"));

		yield return chat.topBalloon.HideBalloon();

		World.current.LoadLevel("home");
		yield return chat.EndScene();
	}

	IEnumerator StepHideFiloChat(ChatCharacter filoChat, float sec) {
		yield return new WaitForSeconds(sec);
		filoChat.HideCharacter();
	}

	IEnumerator StepRandomJump(FargoEndRunner[] me) {
		// Picks a runner other than the last one to jump, plays a random sound, and repeats every
		// 0.5 seconds until mStopJumping is set.
		int index = Random.Range(0, me.Length);
		int last = -1;

		while (!mStopJumping) {
			while (index == last) {
				index = Random.Range(0, me.Length);
			}
			sound.Play(meRandomSound[Random.Range(0, meRandomSound.Length)]);
			me[index].Jump(2.5f);
			last = index;
			yield return new WaitForSeconds(0.5f);
		}
	}

	IEnumerator StepLerpCamera(Vector3 targetPoint, float sec) {
		float timer = 0f;

		World.camera.SetTarget(null);
		// Drops the follow target and sets a wide 200-by-200 level bounds rect before moving the
		// camera by hand.
		World.camera.SetLevelBounds(new Rect(-100f, 100f, 200f, 200f));

		// The z of the target point carries the camera size as a negative number, so z -6 means
		// size 6. It is then zeroed so the camera body stays on the z = 0 plane.
		float targetSize = -targetPoint.z;
		targetPoint.z = 0f;
		float startSize = World.camera.size;
		Vector3 startPoint = World.camera.body.position;

		while (true) {
			timer += Time.deltaTime;

			// Quadratic ease-in-out
			float linear = Mathf.Clamp01(timer / sec);
			// At linear 0.25 this gives 0.125, and at 0.75 it gives 0.875.
			float progress = (linear > 0.5f) ? 1 - (1 - linear) * (1 - linear) * 2 : linear * linear * 2;

			float size = Mathf.Lerp(startSize, targetSize, progress);
			Vector3 point = Vector3.Lerp(startPoint, targetPoint, progress);

			World.camera.body.position = point; 
			World.camera.SetCameraSize(size);

			if (progress >= 1f) {
				break;
			}
			yield return null;
		}
	}

	public override void OnSkipScene() {
		sound.Stop(earthQuakeLoop);
		base.OnSkipScene();
	}
}
