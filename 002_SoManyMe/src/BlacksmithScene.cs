/*
 * Runs the blacksmith encounter as a three-stage story driven by a private stage value and the
 * saved profile. The first stage is a meeting that reveals the artifact, the second repeats the
 * hint while the artifact is still missing, and the third is a hand-over that opens the shop and
 * the next tunnel gate. StepPlay picks the stage, and it stops early once FIRST_ARTIFACT is earned
 * unless debug is set. Helper coroutines throw the coin, walk Filo out and reveal the next gate,
 * and some of them run alongside the dialogue. OnSkipScene reads the same stage to apply whatever
 * the interrupted stage would have saved.
 */
using System.Collections;
using UnityEngine;
using SoManyMe;

public class BlacksmithScene : ChatScene {
	private const int STATE_IDLE = 0;
	private const int STATE_MEET_BLACKSMITH = 1;
	private const int STATE_FIND_ARTIFACT = 2;
	private const int STATE_FOUND_ARTIFACT = 3;
	
	public bool debug;
	public Transform filoPoint;
	public Transform blacksmithPoint;
	public Transform focusTarget;
	public Shop shop;
	public Blacksmith blacksmith;
	public SFX roktarhYeah;
	public SFX roktarhWatchOut;
	public SFX roktarhRandom;
	public TunnelGate nextGate;
	public Transform nextGateFocus;
	public GameObject artifact;
	public Transform artifactFocus;
	public FiloVoice filoVoice;
	public GameObject entrance;
	public Transform exitPoint;
	public CoinItem coin;
	public SFX coinDropSound;
	public SFX revealSmokySound;
	public SFX unlockSound;
	public SFXSet sound;

	/// <summary>
	/// Current stage. It starts at STATE_IDLE as the field default and never returns there, so a
	/// second StepPlay after the meeting goes straight to the artifact check without reading
	/// MEET_BLACKSMITH again.
	/// </summary>
	private int mState;
	public ShopBooth shopBooth;
	public HomeDragolaScene homeDragolaScene;

	/// <summary>
	/// Moves the coin along a hand-stepped ballistic arc from begin to end. The launch speed makes
	/// the coin rise sUp = 1 above its start, then fall to end's height, and d.x is spread over the
	/// total flight time. Example with d = (2, -1): verticalSpeed = sqrt(60) ≈ 7.75, tUp ≈ 0.26 s,
	/// sDown = 2, tDown ≈ 0.37 s, t ≈ 0.62 s and horizontalSpeed ≈ 3.2.
	/// </summary>
	private IEnumerator StepThrowCoin(Vector3 begin, Vector3 end) {
		Transform coinBody = coin.transform;
		coinBody.position = begin;
		SMMTools.SetActive(coin.gameObject, true);
		// Only the local copies lose their z. The coin was already placed at begin with its z, and
		// v has no z part, so it flies at that depth until the last line puts it at end with z =
		// 0.
		begin.z = 0;
		end.z = 0;
		Vector3 d = end - begin;
		float gravity = 30f;
		float sUp = 1f;
		float verticalSpeed = Mathf.Sqrt(2f * sUp * gravity);
		float tUp = verticalSpeed / gravity;
		float sDown = sUp - d.y;
		// If end lies more than 1 above begin, the arc cannot reach it and the fall time becomes
		// 0. The coin is then below end.y after the first step and snaps straight to end.
		if (sDown < 0) sDown = 0;
		float tDown = Mathf.Sqrt(2f * sDown / gravity);
		float t = tUp + tDown;
		float horizontalSpeed = d.x / t;
		Vector3 v = Vector3.right * horizontalSpeed + Vector3.up * verticalSpeed;
		Vector3 g = -Vector3.up * gravity;
		// Position is stepped before gravity is added, and the loop ends on the first frame the
		// coin drops below end.y. The flight length therefore depends on frame timing, and the
		// final placement at end hides the overshoot.
		while (true) {
			float dt = Time.deltaTime;
			coinBody.position += v * dt;
			if (coinBody.position.y < end.y) break;
			v += g * dt;
			yield return null;
		}
		coinBody.position = end;
	}

	public override IEnumerator StepPlay () {
		// Only the first play reads the profile. FIRST_ARTIFACT ends the scene at once,
		// MEET_BLACKSMITH jumps to the search stage, and otherwise the meeting plays; debug always
		// starts at the meeting.
		if (mState == STATE_IDLE) {
			if (debug) {
				mState = STATE_MEET_BLACKSMITH;
			} else {
				if (Preference.profile.HasEarnStory(Story.FIRST_ARTIFACT)) {
					yield break;
				}
				if (Preference.profile.HasEarnStory(Story.MEET_BLACKSMITH)) {
					mState = STATE_FIND_ARTIFACT;
				} else {
					mState = STATE_MEET_BLACKSMITH;
				}
			}
		}
		// The blacksmith stays under manual control for the whole dialogue and is released before
		// EndScene. Each line is framed by a CrossFade and a Blend to 0, so the greeting or talk
		// animation runs only while that line is shown.
		if (mState == STATE_MEET_BLACKSMITH) {
			blacksmith.StartManualControl();
			ChatBooth chat = World.current.chat;
			yield return chat.BeginScene(this);
            Camcorder camera = World.camera;
			camera.FlyTo(focusTarget, 1f);
			Fargo filo = World.current.FindFargo(Character.FILO);
			// Filo is made leader before the dialogue; StepDismissFilo later acts on
			// World.current.fargo, not on this local reference.
			World.current.ChangeFargoLeader(filo);
            filo.FaceTo(blacksmith.transform.position);
			ChatCharacter blacksmithChat = chat.SpawnChatCharacter(Character.BLACKSMITH, ChatAnchor.BottomLeft);
			ChatCharacter filoChat = chat.SpawnChatCharacter(Character.FILO, ChatAnchor.BottomRight);
			yield return blacksmith.WalkTo(blacksmithPoint.position.x);
            blacksmith.FaceTo(filo.transform.position);
            blacksmith.clip.CrossFade("greeting");
			yield return blacksmithChat.Say(Localized.Text("Hey! Watch your feet! Green Beans."), roktarhWatchOut);
            blacksmith.clip.Blend("greeting", 0f);
            blacksmithChat.HideCharacter();
			yield return filo.WalkAndJumpTo(filoPoint.position.x);
			yield return filoChat.Say(Localized.Text("We just hit the rainbow and the we are here, what is this place?"), filoVoice.curious2);
			filoChat.HideCharacter();
            blacksmith.clip.CrossFade("talk");
			yield return blacksmithChat.Say(Localized.Text("This is my home, the [purple]Horizon Ruin[-]. The only place where remnants of the ancient are."), roktarhRandom);
            blacksmith.clip.Blend("talk", 0f);
			blacksmithChat.HideCharacter();
			yield return filoChat.Say(Localized.Text("Sound boring, what are you doing here actually?"), filoVoice.curious);
			filoChat.HideCharacter();
            blacksmith.clip.CrossFade("talk");
			yield return blacksmithChat.Say(Localized.Text("I am here to recover the lost knowledge. Hey, maybe you can help me."), roktarhRandom);
            blacksmith.clip.Blend("talk", 0f);
            blacksmithChat.HideCharacter();
			filoChat.HideCharacter();
			camera.FlyTo(artifactFocus, 3f);
			yield return new WaitForSeconds(1f);
			sound.Play(revealSmokySound);
			SMMTools.SetActive(artifact, true);
            blacksmith.clip.CrossFade("talk");
			yield return blacksmithChat.Say(Localized.Text("You see that blue shiny thing over there."), roktarhRandom);
			// Started without waiting, so Filo begins walking to exitPoint while the blacksmith's
			// next line is still on screen.
			StartCoroutine(StepDismissFilo());
			yield return blacksmithChat.Say(Localized.Text("Bring it to me, I can make you a powerful artifact of the ancient time."), roktarhRandom);
            blacksmith.clip.Blend("talk", 0f);
			filoChat.HideCharacter();
			blacksmithChat.HideCharacter();
            blacksmith.StopManualControl();
			World.camera.Resume();
            yield return chat.EndScene();

			// The stage and story flag are saved only after EndScene. A skip before this point is
			// completed by OnSkipScene instead.
			mState = STATE_FIND_ARTIFACT;
            Preference.profile.EarnStory(Story.MEET_BLACKSMITH);
			Preference.profile.Commit();
		} else if (mState == STATE_FIND_ARTIFACT) {
			// The home level's artifact key is masked to its low ten bits before the profile
			// lookup. The ACQUIRED bit of the status decides between repeating the hint and the
			// hand-over.
			int artifactKey = Level.GetArtifactKey(Level.LVL_HOME) & 1023;
			int artifactStatus = Preference.profile.GetArtifactStatus(artifactKey);
			if ((artifactStatus & Artifact.ACQUIRED) <= 0) {
				SMMTools.SetActive(artifact, true);
                blacksmith.StartManualControl();
                ChatBooth chat = World.current.chat;
				yield return chat.BeginScene(this);
				Fargo filo = World.current.FindFargo(Character.FILO);
                World.current.ChangeFargoLeader(filo);
                filo.FaceTo(blacksmith.transform.position);
                World.camera.FlyTo(artifactFocus, 3f);
				yield return new WaitForSeconds(0.2f);
				ChatCharacter blacksmithChat = chat.SpawnChatCharacter(Character.BLACKSMITH, ChatAnchor.BottomLeft);
				yield return blacksmithChat.Say(Localized.Text("You see that blue shiny thing over there."), roktarhYeah);
				StartCoroutine(StepDismissFilo());
				yield return blacksmithChat.Say(Localized.Text("Bring it to me, I can make you a powerful artifact of the ancient time."), roktarhRandom);
                blacksmith.clip.Blend("talk", 0f);
                blacksmithChat.HideCharacter();
                blacksmith.StopManualControl();
                World.camera.Resume();
                yield return chat.EndScene();
			} else {
                // The stage is set before the scene starts, so a skip at any moment of the
                // hand-over still grants FIRST_ARTIFACT, the shop and the gate reveal through
                // OnSkipScene.
                mState = STATE_FOUND_ARTIFACT;
                blacksmith.StartManualControl();
                ChatBooth chat = World.current.chat;
                yield return chat.BeginScene(this);
                Camcorder camera = World.camera;
                camera.FlyTo(focusTarget, 1f);
                Fargo filo = World.current.FindFargo(Character.FILO);
                World.current.ChangeFargoLeader(filo);
                filo.FaceTo(blacksmith.transform.position);
                ChatCharacter blacksmithChat = chat.SpawnChatCharacter(Character.BLACKSMITH, ChatAnchor.BottomLeft);
                ChatCharacter filoChat = chat.SpawnChatCharacter(Character.FILO, ChatAnchor.BottomRight);
                yield return blacksmith.WalkTo(blacksmithPoint.position.x);
                blacksmith.FaceTo(filo.transform.position);
                yield return filo.WalkAndJumpTo(filoPoint.position.x);
				yield return filoChat.Say(Localized.Text("I've got it! Now, make me some cool stuff!"), filoVoice.happy);
				filoChat.HideCharacter();
				// The coin is thrown from 1 above the blacksmith to 2 right of blacksmithPoint,
				// and the scene waits for it to land before the next line.
				Vector3 moneyPoint = blacksmithPoint.position + Vector3.right * 2;
				this.sound.Play(this.coinDropSound);
                yield return StartCoroutine(StepThrowCoin(blacksmith.transform.position + 
                   Vector3.up * 1f, moneyPoint));
                blacksmith.clip.CrossFade("talk");
				yield return blacksmithChat.Say(Localized.Text("Actually, I will need a few [coin] [orange]Relic Fragments[-] as the material."), roktarhYeah);
				blacksmith.clip.Blend("talk", 0f);
				// Not awaited. The blacksmith starts walking toward the coin, and the coin is
				// picked up after a fixed 0.3 s whether or not he has reached it.
				blacksmith.WalkTo(coin.transform.position.x);
				yield return new WaitForSeconds(0.3f);
				coin.PickUp();
                blacksmith.clip.CrossFade("talk");
				yield return blacksmithChat.Say(Localized.Text("I can make one right now if you have enough of them."), roktarhRandom);
                blacksmith.clip.Blend("talk", 0f);
                blacksmithChat.HideCharacter();
				yield return filoChat.Say(Localized.Text("Great, Let's see what you got."), filoVoice.hello);
				yield return filoChat.HideCharacter();
                World.camera.Resume();
                yield return chat.EndScene();
                // FIRST_ARTIFACT is committed before the shop appears. On later loads Awake leaves
                // the shop active only once this flag is set.
                Preference.profile.EarnStory(Story.FIRST_ARTIFACT);
                Preference.profile.Commit();
                SMMTools.SetActive(shop.gameObject, true);
                shopBooth.ShowShopBooth();
				yield return new WaitForSeconds(0.3f);
				// Not awaited, so StepPlay returns while the camera still tours the next gate;
				// that coroutine hands back player control at its end.
				StartCoroutine(StepShowNextGate());
			}
		}
	}

	/// <summary>
	/// Unlocks nextGate with a firework at its key holder. If BECOME_DRAGOLA is earned but
	/// HOME_DRAGOLA is not, it also shows the Dragola transformer and saves HOME_DRAGOLA, which
	/// keeps Home.Start from playing the Dragola scene later. Control and the entrance return only
	/// after the camera resumes.
	/// </summary>
	private IEnumerator StepShowNextGate () {
		World.camera.FlyTo(nextGateFocus, 3f);
		yield return new WaitForSeconds(1.5f);
		sound.Play(unlockSound);
		World.current.SpawnAgent(Family.FX_FIREWORK, nextGate.keyHolder.position, Quaternion.identity);
		yield return new WaitForSeconds(0.2f);
		nextGate.UnlockGate();
		yield return new WaitForSeconds(1f);

		if (!Preference.profile.HasEarnStory(Story.HOME_DRAGOLA) && Preference.profile.HasEarnStory(Story.BECOME_DRAGOLA)) {
			World.camera.FlyTo(homeDragolaScene.focus, 3f);
			yield return new WaitForSeconds(1f);
			Vector3 p = homeDragolaScene.transformer.transform.position;
			World.current.SpawnAgent(Family.FX_FIREWORK, p + 2 * Vector3.up, Quaternion.identity);
			World.current.SpawnAgent(Family.FX_SMOKE_BOMB, p + 2 * Vector3.up, Quaternion.identity);
			sound.Play(homeDragolaScene.appearSound1);
			SMMTools.SetActive(homeDragolaScene.transformer, true);
			yield return new WaitForSeconds(1f);
			Preference.profile.EarnStory(Story.HOME_DRAGOLA);
			Preference.profile.Commit();
		} 

		World.camera.Resume();
		yield return new WaitForSeconds(1f);
		World.current.RestoreFargoControls();
		SMMTools.SetActive(entrance.gameObject, true);
	}

	/// <summary>
	/// Waits one frame, then cancels the current fargo's actions and walks it to exitPoint under
	/// manual control. It then hands control back and reactivates the entrance.
	/// </summary>
	private IEnumerator StepDismissFilo () {
		yield return null;
		Fargo fargo = World.current.fargo;
		fargo.StopAllActions();
		fargo.StartManualControl();
		yield return fargo.WalkAndJumpTo(exitPoint.position.x);
		fargo.StopManualControl();
		World.current.RestoreFargoControls();
		SMMTools.SetActive(entrance.gameObject, true);
	}
	
	/// <summary>
	/// Hides the shop until FIRST_ARTIFACT is earned; with debug set it is always hidden, so the
	/// hand-over reveals it again.
	/// </summary>
	void Awake () {
		if (!debug && Preference.profile.HasEarnStory(Story.FIRST_ARTIFACT)) {
			return;
		}
		SMMTools.SetActive(shop.gameObject, false);
	}
	
	/// <summary>
	/// StopAllCoroutines also ends any running dismissal, coin throw or gate reveal, so each branch
	/// restarts what its stage needs. The meeting saves MEET_BLACKSMITH, shows the artifact and
	/// walks Filo out, and the search only walks Filo out. The hand-over saves FIRST_ARTIFACT,
	/// shows the shop and runs the gate reveal, while IDLE does nothing more.
	/// </summary>
	public override void OnSkipScene () {
		StopAllCoroutines();
		base.OnSkipScene();
		World.current.RestoreFargoControls();
		SMMTools.SetActive(coin.gameObject, false);
        blacksmith.StopManualControl();
		blacksmith.clip.Blend("talk", 0f);
		blacksmith.clip.Blend("greeting", 0f);
		World.camera.Resume();
		if (mState == STATE_MEET_BLACKSMITH) {
			Preference.profile.EarnStory(Story.MEET_BLACKSMITH);
			Preference.profile.Commit();
			SMMTools.SetActive(artifact, true);
			StartCoroutine(StepDismissFilo());
			mState = STATE_FIND_ARTIFACT;
		} else if (mState == STATE_FIND_ARTIFACT) {
			StartCoroutine(StepDismissFilo());
		} else if (mState == STATE_FOUND_ARTIFACT) {
            Preference.profile.EarnStory(Story.FIRST_ARTIFACT);
            Preference.profile.Commit();
            SMMTools.SetActive(shop.gameObject, true);
            StartCoroutine(StepShowNextGate());
		}
	}
}
