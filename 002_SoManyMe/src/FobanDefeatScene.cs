/*
 * Plays the cutscene after Foban's defeat. StepPlay takes the Foban handed over by the battle
 * scene, or spawns one, and keeps it circling in StepFobanFloatAround until mStopFloatAround is
 * set. Meanwhile it tops the party up to four, walks the leader to filoPoint in StepWalkFilo, and
 * runs a scripted chat with camera moves and jumps. It then drops Foban to fobanFallingPoint with
 * StepMoveTo, records the DEFEAT_FOBAN story, ends the chat and starts nextScene. OnSkipScene
 * jumps straight to that end state. In debug mode, Start registers for resets and spawns a party
 * at a fixed checkpoint so the scene can play on its own.
 */
using UnityEngine;
using System.Collections;
using SoManyMe;

public class FobanDefeatScene : ChatScene, IResettable
{
	public bool debug;
	
	public float fobanPatrolRadius = 3f;
	public float fobanPatrolTime = 9f;
	public float fobanFallingSpeed = 1f;

	public Foban foban;
	public Transform filoPoint;
	public Transform fobanPoint;
	public Transform fobanFallingPoint;
	public Transform cameraFocus1;
	public Transform cameraFocus2;

	public Room room;

	public FobanTeslaCoil[] teslaCoils;
	public GameObject[] enableWhilePlaying;
	public GameObject[] disableBeforePlaying;

	public SFXSet sound;
	
	public SFX filoHello;
	public SFX filoHappy;
	public SFX brainySurprised;
	public SFX fobanCloseEye;
	public SFX fobanImmensePain1;
	public SFX fobanImmensePain2;

	public DestroyableGroup destroyableGroup;
	public LavaChaseScene nextScene;
	
	bool mStopFloatAround;
	bool mIsFiloWalking;
	
	#region MonoBehaviour
	
	IEnumerator Start()
	{
		if (debug) {
			// Registration for resets happens only here, so OnResetLevel only runs in debug mode.
			World.current.AddResettable(this);
			World.current.DespawnFargoFamily();
			Vector3 spawnPoint = new Vector3(286f, 11.5f);
			World.current.SaveCheckpoint(spawnPoint, Family.NOTHING);
			SpawnHeroSquad();
			// Waits one frame after spawning the party before playing.
			yield return null;
			Play();
		}
	}

	#endregion

	#region IResettable
	
	Fargo SpawnFargo(Vector3 position, int friendIndex)
	{
		int c = World.current.chapterKey;
		Fargo f = (Fargo)World.current.SpawnAgent(Family.FARGO, position, Quaternion.identity);
		f.friendIndex = friendIndex;
		// The character key comes from the current chapter and the friend slot, and is set before
		// ReloadCostume so the costume matches it.
		f.characterKey = SoManyMe.Level.GetChapterCharacter(c, friendIndex);
		f.ReloadCostume();
		return f;
	}

	void SpawnHeroSquad()
	{
		Vector3 position = World.current.GetLastCheckpoint();
		World.current._SetHasSpawnFargoFamily(true);
		World.current.SaveCheckpoint(position, Family.NOTHING);
		// Spawns four Fargos (slots 0, 3, 4 and 5), which is why countFargos is set to 4; the
		// camera follows the one in slot 0.
		Agent fargo = SpawnFargo(position, 0);
		SpawnFargo(position, 3);
		SpawnFargo(position, 4);
		SpawnFargo(position, 5);
		World.current.countFargos = 4;
		World.camera.WarpToPoint(position);
		World.camera.SetTarget(fargo.body);
	}

	public void OnResetLevel()
	{
		SpawnHeroSquad();
	}
	
	#endregion
	
	IEnumerator StepFobanFloatAround()
	{
		float twoPi = Mathf.PI * 2;
		float timer = 0;
		while(true) {
			if (mStopFloatAround) break;
			Agent player = World.current.player;
			if (player != null) {
				float dt = Time.deltaTime;
				timer += dt;
				while (timer > fobanPatrolTime)
					timer -= fobanPatrolTime;
				
				float angle = timer / fobanPatrolTime * twoPi;
				float x = Mathf.Cos(angle) * fobanPatrolRadius;
				float y = Mathf.Sin(angle) * fobanPatrolRadius;
				
				Vector3 expect = new Vector3(x,y) + fobanPoint.position;
				Vector3 distance = expect - foban.body.position;
				Vector3 d = Vector3.Lerp(foban.body.position, expect, dt) - foban.body.position;
				if (d.sqrMagnitude > 0.001f) {
					foban.body.Translate(d);
				}
				
				float fx = player.body.position.x - foban.body.position.x;
				if (fx < -0.1f) {
					foban.FaceLeft();
				} else if (0.1f < fx) {
					foban.FaceRight();
				}
			}
			
			yield return null;
		}
	}
	
	void DeactivateAllTeslaCoils()
	{
		for (int i = teslaCoils.Length - 1; i >= 0; i--) {
			teslaCoils[i].Deactivate();
		}
	}
	
	public override IEnumerator StepPlay()
	{
		if (foban == null) {
			foban = World.current.SpawnAgent(Family.FOBAN, fobanPoint.position, Quaternion.identity) as Foban;
		}
		foban.StartManualControl();
		// Colliders stay off for the cutscene, unlike the battle, so nothing can hit Foban here.
		foban.SetCollidersEnable(false);
		
		mStopFloatAround = false;
		StartCoroutine(StepFobanFloatAround());
		
		for (int i = enableWhilePlaying.Length - 1; i >= 0; i--) {
			GameObject g = enableWhilePlaying[i];
			SMMTools.SetActive(g, true);
		}
		
		for (int i = disableBeforePlaying.Length - 1; i >= 0; i--) {
			GameObject g = disableBeforePlaying[i];
			SMMTools.SetActive(g, false);
		}
		
		int m = World.current.mFargos.Count;
		// Spawns only the missing Fargos; with two present, two more are spawned at the current
		// Fargo's position.
		for (int i = m; i < 4; i++) {
			World.current.countFargos++;
			World.current.SpawnFargo(World.current.fargo.body.position);
		}
		
		World.current.ReloadFargoBridge();
			
		ChatBooth chat = World.current.chat;
		yield return chat.BeginScene(null);

		World.current.EnterRoom(room);
		
		// Not awaited: Foban slides to fobanPoint over 1 s while the scene continues.
		StartCoroutine(StepMoveTo(foban.body, fobanPoint.position, 1f));
		foban.clip.CrossFade("Stun_Repeat");
		
		yield return new WaitForSeconds(2f);
		World.camera.FlyTo(cameraFocus1, 1f);
		
		float x = filoPoint.position.x;
		// Runs in parallel; the loop below waits on mIsFiloWalking before Filo is made leader.
		StartCoroutine(StepWalkFilo(x));
		
		sound.Play(fobanImmensePain1);
		World.camera.Shake(1f);
		
		ChatCharacter fobanChat = chat.SpawnChatCharacter(Character.FOBAN, ChatAnchor.BottomRight);
		
		sound.Play(fobanImmensePain2);
		yield return fobanChat.Say(Localized.Text("UGGGHHHYAAAAAAARRRGGGHHHHH....."));
		World.camera.Shake(3f);
		yield return fobanChat.Say(Localized.Text("So much power. Too much...\nI can't... absorb... it all."));
		fobanChat.HideCharacter();
		World.camera.FlyTo(cameraFocus2, 3f);
		
		while (mIsFiloWalking) {
			yield return null;
		}
		
		Fargo filo = World.current.FindFargo(Character.FILO);
		World.current.ChangeFargoLeader(filo);
		// One frame passes between the leader change and taking manual control.
		yield return null;
		
		filo.StartManualControl();
		yield return filo.WalkTo(x);
		filo.FaceLeft();
		
		Fargo brainy = World.current.FindFargo(Character.BRAINY_ME);
		ChatCharacter brainyChat = chat.SpawnChatCharacter(Character.BRAINY_ME, ChatAnchor.BottomLeft);
		
		Fargo me = World.current.FindFargo(Character.ME_TOO);
		me.StartManualControl();
		// Not awaited, so Me Too walks while Brainy's walk is awaited; the two end up 1.5 units on
		// either side of Filo.
		me.WalkTo(x + 1.5f);
		
		brainy.StartManualControl();
		yield return brainy.WalkTo(x - 1.5f);
		brainy.FaceRight();
		me.FaceLeft();
		yield return brainy.Jump(1f);
		
		yield return brainyChat.Say(Localized.Text("Filo, I believe it's customary for the hero to say something clever after defeating the villain."), brainySurprised);
		
		brainyChat.HideCharacter();
		
		filo.FaceRight();
		brainy.FaceRight();
		me.FaceRight();
		
		World.camera.Shake(6f);
		
		foban.clip.CrossFade("Stun_To_Scream");
		foban.clip.CrossFadeQueued("Scream_Repeat");
		
		yield return new WaitForSeconds(1f);
		DeactivateAllTeslaCoils();
		
		filo.Jump(1f);
		World.camera.Shake(6f);
		
		me.FaceLeft();
		
		ChatCharacter filoChat = chat.SpawnChatCharacter(Character.FILO, ChatAnchor.BottomLeft);
		
		yield return filoChat.Say(Localized.Text("Ouch?\nC'mon. No time for cliches"), filoHello);
		filoChat.HideCharacter();
		
		me.Jump(1f);
		
		ChatCharacter meChat = chat.SpawnChatCharacter(Character.ME_TOO, ChatAnchor.BottomRight);
		yield return meChat.Say(Localized.Text("Right behind."), filoHappy);
		meChat.HideCharacter();
		
		World.camera.FlyTo(cameraFocus1, 3f);
		World.camera.Shake(6f);
		
		// Stops the float loop so it no longer moves Foban while StepMoveTo drops it.
		mStopFloatAround = true;
		foban.clip.Play("See_Top");
		yield return new WaitForSeconds(1f);
		foban.clip.CrossFade("Scream_To_DropDown");
		yield return new WaitForSeconds(0.4f);
		foban.clip.CrossFade("Dropdow_Repeat");
		yield return new WaitForSeconds(0.5f);
		
		foban.sound.Play(fobanCloseEye);
		destroyableGroup.Explode();
		
		yield return new WaitForSeconds(0.5f);
		
		yield return new WaitForSeconds(0.4f);
		yield return new WaitForSeconds(0.4f);
		
		yield return StartCoroutine(StepMoveTo(foban.body, fobanFallingPoint.position, 1f));
		
		yield return new WaitForSeconds(0.4f);
		
		World.camera.FlyTo(cameraFocus2, 3f);
		
		// Counts down to index 1, so every Fargo except the one at index 0 walks over to Filo.
		for (int i = World.current.mFargos.Count - 1; i >= 1; --i) {
			Fargo friend = World.current.mFargos[i];
			friend.StartManualControl();
			friend.FaceLeft();
			friend.WalkTo(filo.body.position.x);
		}
		
		filo.FaceLeft();
		
		// The same three profile calls appear in OnSkipScene, so skipping still records the
		// defeat.
		SoManyMe.Preference.profile.EarnStory(Story.DEFEAT_FOBAN);
		SoManyMe.Preference.profile.ReportCompletionAchievementScore();
		SoManyMe.Preference.profile.Commit();
		
		World.current.RestoreFargoControls();

		yield return new WaitForSeconds(0.2f);
		World.camera.Resume();

		yield return chat.EndScene();
		
		for (int i = enableWhilePlaying.Length - 1; i >= 0; i--) {
			GameObject g = enableWhilePlaying[i];
			SMMTools.SetActive(g, false);
		}
		
		if (nextScene != null) {
			nextScene.Play();
		}
	}
	
	IEnumerator StepWalkFilo(float x)
	{
		// Uses whichever Fargo is currently controlled, not Filo by name.
		Fargo actor = World.current.fargo;
		actor.StartManualControl();
		mIsFiloWalking = true;
		
		// Walk first if actor is on the right side of x
		if (x < 258f) {
			// For targets left of x = 258, an actor right of that point first walks to 258 and is
			// then looked up again.
			if (258f < actor.body.position.x) {
				yield return actor.WalkTo(258f);
				
				// fargo maybe changed when this agent entered lava
				actor = World.current.fargo;
			}
		}
		yield return actor.WalkTo(x);
		
		// The flag is cleared one second after arrival, which holds StepPlay back for that long.
		yield return new WaitForSeconds(1f);
		mIsFiloWalking = false;
	}
	
	IEnumerator StepMoveTo(Transform sender, Vector3 point, float sec)
	{
		float timer = 0f;
		Vector3 start = sender.position;
		while (true) {
			float dt = Time.deltaTime;
			timer += dt;
			// Linear motion from the position captured at the start; with sec = 1, the body is
			// halfway at 0.5 s. Clamping makes the last frame land exactly on the point.
			float progress = Mathf.Clamp01(timer / sec);

			sender.position = Vector3.Lerp(start, point, progress);
			if (progress >= 1f) break;
			yield return null;
		}
	}
	
	public override void OnSkipScene ()
	{
		// Stops StepPlay and its helpers first, so none of them can move actors after the end
		// state is set.
		StopAllCoroutines();
		
		base.OnSkipScene();
		
		SoManyMe.Preference.profile.EarnStory(Story.DEFEAT_FOBAN);
		SoManyMe.Preference.profile.ReportCompletionAchievementScore();
		SoManyMe.Preference.profile.Commit();
		
		World.camera.Shake(0f);
		
		World.current.DespawnFargoFamily();
		// Rebuilds the party at filoPoint and puts Foban straight at fobanFallingPoint in its
		// floor idle.
		World.current.SpawnFargoFamily(filoPoint.position);
		foban.clip.CrossFade("ToFloor_Idle");
		foban.body.position = fobanFallingPoint.position;

		for (int i = enableWhilePlaying.Length - 1; i >= 0; i--) {
			GameObject g = enableWhilePlaying[i];
			SMMTools.SetActive(g, false);
		}
		
		if (nextScene != null) {
			nextScene.Play();
		}
	}
}
