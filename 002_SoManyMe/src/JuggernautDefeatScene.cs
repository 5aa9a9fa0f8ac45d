/*
 * Plays the cut scene after the Juggernaut boss is beaten. StepPlay readies the Juggernaut, opens
 * the chat scene and takes the player out of the dinosaur if needed. It then runs the defeat part
 * and the flora part in turn before recording the story and loading home. Side coroutines wave the
 * trunk, emit smoke and loop engine sounds while mNeedRandomEngineSounds stays true. OnSkipScene
 * applies the same saved results at once.
 */
using UnityEngine;
using System.Collections;

public class JuggernautDefeatScene : ChatScene {
	public FiloVoice filoVoice;

	public Cloud9Voice cloud9Voice;

	public FloraVoice floraVoice;

	public Transform filoPoint;

	public Transform filoExitPoint;

	public Transform focusTarget;

	public Transform focusTarget2;

	public Transform focusTarget3;

	public Transform focusTarget4;

	public Transform floraPoint;

	public Transform floraExitPoint;

	public Juggernaut juggernaut;

	public JuggernautBattleScene battleScene;

	public RollUpGate leftGate;

	public RollUpGate rightGate;

	public AmbientProxy steam;

	public PickupItem2 keycard;

	public Jelly jelly;

	public Transform dropKeycardPoint;

	public SFX dropKeycardSound;

	public SFX dropKeycardSound2;

	public SFX generiLongSound;

	public SFX moveABitSound;

	public SFX tripleTrunkShakeSound;
	
	/// <summary>
	/// Keeps StepPlayRandomEngineSounds looping; clearing it ends the loop after its current wait.
	/// </summary>
	private bool mNeedRandomEngineSounds;
	
	public SFX randomEngineSound;

	public GameObject[] disableWhilePlaying;
	
	public Collider[] springColliders;

	//******** FLORA ********//

	public Flora flora;

	public Transform floraSpawnPoint;

	public SFX marimbaSound;

	public SFX floraGoneSound;

	public SFXSet sound;

	public Transform juggernautSpawnPoint;
	
	/// <summary>
	/// Flies the keycard on a ballistic arc that rises sUp above begin and lands at end. With sUp 5
	/// and gravity 30, the launch speed is sqrt(300) ≈ 17.3, so tUp ≈ 0.58. For an end 1 unit
	/// lower, sDown = 6 and tDown ≈ 0.63, and the horizontal speed is d.x / 1.21. If end lies above
	/// the apex, sDown is clamped to 0 and the card snaps to end as soon as it starts falling.
	/// </summary>
	IEnumerator StepThrowCard(Vector3 begin, Vector3 end, float sUp) {
		Transform cardBody = keycard.body;
		SMMTools.SetActive(keycard.gameObject, true);
		begin.z = 0;
		end.z = 0;
		cardBody.position = begin;
		Vector3 d = end - begin;
		float gravity = 30;

		float verticalSpeed = Mathf.Sqrt(2 * sUp * gravity);
		float tUp = verticalSpeed / gravity;
		float sDown = sUp - d.y;
		if (sDown < 0) {
			sDown = 0;
		}
		float tDown = Mathf.Sqrt(2 * sDown / gravity);
			
		float t = tUp+tDown; 
		float horizontalSpeed = d.x / t;
		Vector3 v = new Vector3(horizontalSpeed, verticalSpeed);
		Vector3 g = new Vector3 (0, -gravity);
		
		Vector3 p = begin;
		while (true) {
			float dt = Time.deltaTime;
			p += v * dt; 
			cardBody.position = p;
			// Stops only once the card is both below the target height and descending, so the
			// rising half never ends the flight early. The final position is then snapped to end.
			if (p.y < end.y && v.y < 0) {
				break;
			}
			v += g * dt;
			yield return null;
		}
		cardBody.position = end;
	}

	/// <summary>
	/// Delays the boss smoke and steam by sec seconds without blocking the caller.
	/// </summary>
	IEnumerator StepEmitBossSmoke(float sec) {
		yield return new WaitForSeconds(sec);
		juggernaut.EmitSmoke(true);
		steam.Play();
	}

	/// <summary>
	/// Pushes the trunk out once, shakes it three times between two offsets at 0.2 seconds per
	/// move, then dismisses it.
	/// </summary>
	IEnumerator StepWaveTrunk() {
		yield return juggernaut.MoveTrunk(new Vector3(1, -0.5f, 0), 5.0f, 0.3f);
		int k = 0;
		while (k < 3) {
			yield return juggernaut.MoveTrunk(new Vector3(2, -0.5f, 0), 5.0f, 0.2f);
			yield return juggernaut.MoveTrunk(new Vector3(1, -0.5f, 0), 5.0f, 0.2f);
			k += 1;
		}
		yield return juggernaut.DismissTrunk();
	}


	/// <summary>
	/// Each sound is followed by a random gap of 0.5 to 1.5 seconds, since Random.value lies in
	/// 0..1.
	/// </summary>
	IEnumerator StepPlayRandomEngineSounds() {
		while (mNeedRandomEngineSounds) {
			juggernaut.sound.Play(randomEngineSound);
			yield return new WaitForSeconds(0.5f + Random.value);
		}
	}	

	IEnumerator StepPlayJuggernautDefeat() {
		ChatBooth chat = World.current.chat;
		// begin
		int i = disableWhilePlaying.Length - 1;
		while (i >= 0) {
			SMMTools.SetActive(disableWhilePlaying[i], false);
			i --;
		}
		//
		i = springColliders.Length - 1;
		while (i >= 0) {
			springColliders[i].enabled = false;
			i --;
		}
		jelly.AcquireJelly();
		//
		leftGate.clip["open"].speed = -1;
		rightGate.clip["open"].speed = -1;
		// setup
		ChatAnchor bottomRight = ChatAnchor.BottomRight;
		ChatAnchor bottomLeft = ChatAnchor.BottomLeft;
		// When the Juggernaut faces left, the scene root is mirrored on x and the two chat anchors
		// swap sides.
		if (juggernaut.cockpit.face == Agent.FACE_LEFT) {
			transform.localScale = new Vector3(-1, 1, 1);
			bottomLeft = ChatAnchor.BottomRight;
			bottomRight = ChatAnchor.BottomLeft;
		}
		yield return null;
		// Start Scene //
		juggernaut.SetCollidersEnable(false);
		World.camera.FlyTo(focusTarget, 2.0f);
		Fargo player = World.current.fargo;
		keycard.collider.enabled = false;
		juggernaut.sound.Play(dropKeycardSound);
		// *** THROW FIRST CARD *** //
		if (juggernaut.cockpit.face == Agent.FACE_LEFT) {
			yield return StartCoroutine(StepThrowCard(juggernaut.body.position + 1*Vector3.up, dropKeycardPoint.position, 5));
		} else {
			yield return StartCoroutine(StepThrowCard(juggernaut.body.position + 1*Vector3.up, dropKeycardPoint.position, 5));
		}
		sound.Play(dropKeycardSound2);
		// ************************* //
		// *** THROW SECOND CARD *** //
		yield return StartCoroutine(StepThrowCard(keycard.body.position, dropKeycardPoint.position, 1));
		sound.Play(dropKeycardSound2);
		// ************************* //
		// Filo walk to the keycard and ask about this
		Fargo filo = World.current.FindFargo(SoManyMe.Character.FILO);
		World.current.ChangeFargoLeader(filo);
		filo.StartManualControl();
		yield return filo.WalkAndJumpTo(filoPoint.position.x);

		mNeedRandomEngineSounds = true;
		StartCoroutine(StepPlayRandomEngineSounds());

		filo.FaceTo(juggernaut.body.position);
		ChatCharacter filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, bottomRight);
		yield return filoChat.Say(Localized.Text("Oh! what is that?!"));
		player.FaceTo(juggernaut.transform.position);
		StartCoroutine(StepWaveTrunk());
		StartCoroutine(StepEmitBossSmoke(1));
		ChatCharacter juggChat = chat.SpawnChatCharacter(SoManyMe.Character.JUGGERNAUT, bottomLeft);
		juggChat.speakerLabel.text = Localized.Text("Juggernaut Captain");
		yield return juggChat.Say(Localized.Text("No! No! No! It's nothing, really. Don't pick it up."), cloud9Voice.pissed);
		juggChat.HideCharacter();
		yield return filoChat.Say(Localized.Text("Interesting!"));
		// The keycard's collider, off since the scene began, comes back on only now, just before
		// Filo walks to it.
		keycard.collider.enabled = true;
		// *** WALK TO KEYCARD *** //
		yield return filo.WalkAndJumpTo(keycard.body.position.x);
		// COLLECT THE KEYCARD
		World.current.gui.ShowArtifact(SoManyMe.Artifact.VOLCANO_KEY);
		filo.FaceTo(juggernaut.body.position);
		yield return juggChat.Say(Localized.Text("C'mon you stupid hunk of junk, get up! Nothing can stop the [purple]Juggernaut[-]!"), cloud9Voice.pissed2);
		juggChat.HideCharacter();
		
		// With the Generi character present, Filo stops 1.5 units to the side of the keycard set
		// by the Juggernaut's facing, jumps, and the extra laugh exchange plays. Otherwise only
		// the shorter lines play.
		Fargo generi = World.current.FindFargo(SoManyMe.Character.GENERI_ME);
		if (generi) {
			if (juggernaut.cockpit.face == Agent.FACE_LEFT) {
				yield return filo.WalkTo(keycard.body.position.x + 1.5f);
			} else {
				yield return filo.WalkTo(keycard.body.position.x - 1.5f);
			}
			filo.Jump();
			yield return filoChat.Say(Localized.Text("More like JuggerNAUGHT, am I right!"), filoVoice.angry);
			yield return filoChat.HideCharacter();
			ChatCharacter generiChat = chat.SpawnChatCharacter(SoManyMe.Character.GENERI_ME, bottomRight);
			World.current.PlayVoice(generiLongSound);
			yield return generiChat.Print(Localized.Text("Hee hee hee hee hee hee..."));
			yield return new WaitForSeconds(0.1f);
			yield return generiChat.Say(Localized.Text("Hee hee hee hee hee hee...\nHee hee hee hee..."));
			yield return generiChat.HideCharacter();
			yield return filoChat.Say(Localized.Text("[gray](Well, at least he laughs at my jokes.)[-]"));
			yield return filoChat.Say(Localized.Text("Tell me where the others are!"), filoVoice.mischief);
			filoChat.HideCharacter();
		} else {
			yield return filoChat.Say(Localized.Text("More like JuggerNAUGHT!"), filoVoice.angry);
			yield return filoChat.Say(Localized.Text("Tell me where the others are!"), filoVoice.mischief);
			filoChat.HideCharacter();
		}

		// A second trunk wave runs alongside the cough-and-laugh lines.
		StartCoroutine(StepWaveTrunk());
		juggernaut.sound.Play(tripleTrunkShakeSound);
		yield return juggChat.Print(Localized.Text("Her her... cough..."));
		yield return new WaitForSeconds(0.05f);
		World.current.PlayVoice(cloud9Voice.laugh);
		yield return juggChat.Print(Localized.Text("Her her... cough... her... long gone."));
		yield return new WaitForSeconds(0.05f);
		yield return juggChat.Say(Localized.Text("Her her... cough... her... long gone.\nYou'll never find them!"));
		yield return juggChat.HideCharacter();
		yield return filoChat.Say(Localized.Text("Fine! See you around, scrap heap!"), filoVoice.hello);
		yield return filoChat.HideCharacter();
		
		// This is the 2nd part of the scene
		World.camera.FlyTo(focusTarget2, 2.0f);
		yield return new WaitForSeconds(0.2f);
		yield return filo.WalkAndJumpTo(filoExitPoint.position.x);

		yield return new WaitForSeconds(0.5f);
		// Clearing the flag here lets the engine sound loop stop before the flora part begins.
		mNeedRandomEngineSounds = false;
		// *********************************************** //
		// End of JuggernautDefeatScene
		// *********************************************** //
		
		SoManyMe.Preference.profile.SetArtifactStatus(SoManyMe.Artifact.VOLCANO_KEY, SoManyMe.Artifact.IN_INVENTORY);
		SoManyMe.Preference.profile.Commit();
	}

	/// <summary>
	/// Stops every running step, then saves the keycard, the story and the achievement score at
	/// once and loads home. The flora part never plays.
	/// </summary>
	public override void OnSkipScene () {
		StopAllCoroutines();
		SoManyMe.Preference.profile.SetArtifactStatus(SoManyMe.Artifact.VOLCANO_KEY, SoManyMe.Artifact.IN_INVENTORY);
		SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.DEFEAT_JUGGERNAUT);
		SoManyMe.Preference.profile.ReportCompletionAchievementScore();
		SoManyMe.Preference.profile.Commit();
		World.current.LoadLevel("home");
	}
	
	/// <summary>
	/// Any flora placed in the scene is despawned at once; StepPlayFloraArrives spawns a fresh one
	/// because the field is then null.
	/// </summary>
	void Start() {
		if (flora != null) {
			World.current.DespawnAgent(flora);
			flora = null;
		}
	}

	IEnumerator StepPlayFloraArrives() {
		ChatBooth chat = World.current.chat;
		// Applies the same mirroring as the defeat part when the Juggernaut faces left, but only
		// the left anchor is swapped.
		World.camera.FlyTo(focusTarget3, 3.0f);
		ChatAnchor bottomLeft = ChatAnchor.BottomLeft;
		if (juggernaut.cockpit.face == Agent.FACE_LEFT) {
			transform.localScale = new Vector3(-1, 1, 1);
			bottomLeft = ChatAnchor.BottomRight;
		}
		if (flora == null) {
			flora = World.current.SpawnAgent(Family.FLORA, floraSpawnPoint.position, Quaternion.identity) as Flora;
		}
		flora.StartManualControl();
		// Make flora be drawn in front of the others
		Renderer[] renderers = flora.clip.GetComponentsInChildren<Renderer>();
		foreach (Renderer r in renderers) {
			if (r.sharedMaterial.renderQueue == 3700) continue;
			r.material.renderQueue = 3700;
		}
		World.music.PlaySong(null);
		yield return new WaitForSeconds(0.5f);
		sound.Play(marimbaSound);
		// Not awaited: Flora keeps walking while the next waits and the camera move proceed.
		flora.WalkTo(floraPoint.position.x);
		yield return new WaitForSeconds(1.0f);
		World.camera.FlyTo(focusTarget4, 0.5f);
		ChatCharacter floraChat = chat.SpawnChatCharacter(SoManyMe.Character.FLORA, bottomLeft);
		yield return floraChat.Say(Localized.Text("Oh my! Did [green]Feelo[-] do this?"), floraVoice.glad);
		yield return floraChat.Say(Localized.Text("Serves you right you horrible, horrible man. Next time pick on someone your own size."), floraVoice.angry);
		yield return floraChat.Say(Localized.Text("Now, if you'll kindly tell me which way he went I'll be on my way."), floraVoice.curious2);
		yield return floraChat.Say("....");
		floraChat.HideCharacter();
		yield return new WaitForSeconds(0.1f);
		sound.Play(floraGoneSound);
		yield return flora.WalkTo(floraExitPoint.position.x);
	}

	/// <summary>
	/// Spawns a Juggernaut playing its die animation when none is assigned, disables its colliders
	/// and takes manual control before the chat scene begins.
	/// </summary>
	public override IEnumerator StepPlay() {
		ChatBooth chat = World.current.chat;
		if (juggernaut == null) {
			juggernaut = World.current.SpawnAgent(Family.JUGGERNAUT, juggernautSpawnPoint.position, Quaternion.identity) as Juggernaut;
			juggernaut.clip.CrossFade("die");
		}
		juggernaut.SetCollidersEnable(false);
		juggernaut.StartManualControl();
		yield return chat.BeginScene(this);
		// Out of the vehicle inside the cut scene, where no button pressed for the fight reaches the family.
		if (World.current.player == World.current.dinosaur) {
			World.current.dinosaur.ExitDinosaur();
			yield return new WaitForSeconds(0.3f);
		}
		yield return StartCoroutine(StepPlayJuggernautDefeat());
		yield return StartCoroutine(StepPlayFloraArrives());
		SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.DEFEAT_JUGGERNAUT);
		SoManyMe.Preference.profile.ReportCompletionAchievementScore();
		SoManyMe.Preference.profile.Commit();
		World.current.LoadLevel("home");
		yield return chat.EndScene();
	}
}
