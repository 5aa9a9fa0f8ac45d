/*
 * Runs the opening cutscene: the sleeping character wakes, talks about breakfast and chases a
 * butterfly, and then the player gets control along with a movement tutorial. StepPlay drives the
 * cutscene as a coroutine, started from Start when playOnStart is set or by other code through the
 * ChatScene override. Both its normal ending and OnSkipScene lead into OnEndScene, which switches
 * music, hides scene objects, sends the butterfly along its path and restores controls. The
 * tutorial coroutine then waits for the player to move right before it records the movement story
 * in the profile.
 */
using UnityEngine;
using System.Collections;

public class ButterflyScene : ChatScene {
	public Scene scene;
	public TrackerButterfly butterfly;
	public GameObject[] disabledOnEndObjects;
	public SFX filoMischief, stomach;
	public SFXSet sound;
	public Song introSong;
	public Song levelSong;
	public bool playOnStart = true;
	
	void Start () {
		if (playOnStart) {
			StartCoroutine(StepPlay());
		}
	}
	
	public override IEnumerator StepPlay () {
		Turntable.shared.PlaySong(introSong);
		
		Fargo fargo = World.current.fargo;
		// Manual control is taken before the sleep clip plays, and only OnEndScene gives it back
		// through RestoreFargoControls.
		fargo.StartManualControl();
		Animation fargoClip = fargo.costume.clip;
		fargoClip.Play("sleep");
		yield return new WaitForSeconds(0.1f);
		
		ChatBooth chat = World.current.chat;
		yield return chat.BeginScene(this);
		yield return scene.PlayToCut();
		
		// Each PlayToCut advances the scene to its next cut. Between the first two cuts the script
		// checks every frame until the bridge intro has stopped showing.
		while(Bridge.shared.isShowingIntro) {
			yield return null;
		}
		
		yield return new WaitForSeconds(1f);
		
		yield return scene.PlayToCut();
		ChatCharacter filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, ChatAnchor.BottomLeft);
		yield return filoChat.Say(Localized.Text("Oh Man, what a terrible dream!\nThat's the last time I eat\ngloworms before bed."));
		sound.Play(stomach);
		yield return filoChat.Say(Localized.Text("(......rumble.....growl...)\nBut a stomach wants what a stomach wants. And mine wants breakfast."));
		yield return filoChat.HideCharacter();
		
		yield return scene.PlayToCut();
		World.current.SpawnEmoticon(Family.EMOTICON_PANIC, fargo);
		yield return filoChat.ShowCharacter();
		sound.Play(filoMischief);
		yield return filoChat.Say(Localized.Text("Hey, where are you going?\nWait up, food!"));
		yield return filoChat.HideCharacter();
		
		OnEndScene();
		
		scene.EndScene();
		World.current.chat.EndScene();
		sound.RemoveAllSources(2f);
	}
	
	void OnEndScene () {
		Turntable.shared.PlaySong(levelSong);
		
		for (int i=disabledOnEndObjects.Length-1; i>=0; --i) {
			SMMTools.SetActive(disabledOnEndObjects[i], false);
		}
		
		Fargo fargo = World.current.fargo;
		Animation fargoClip = fargo.GetComponentInChildren<Animation>();
		fargoClip.Blend("sleep", 0f);
		
		Animation butterflyClip = butterfly.GetComponentInChildren<Animation>();
		butterflyClip.Play("flying");
		butterfly.TrackPath();
		World.current.RestoreFargoControls();
		
		StartCoroutine(StepMovementTutorial());
	}
	
	IEnumerator StepMovementTutorial () {
		GUIBooth gui = World.current.gui;
		switch(GamePad.GetControllerFamily()) {
		case GamePad.CONTROLLER_KEYBOARD:
			gui.ShowTutorial(Localized.Text("Use [key:left] and [key:right] to move around and [button:jump] to jump."));
			break;
		default:
			gui.ShowTutorial(Localized.Text("Use [xbox:la] to move around and [button:jump] to jump."));
			break;
		}
		
		// The tutorial stays on screen until the player body passes x 38 in world units. The story
		// flag is then earned and committed once.
		while (World.current.player.body.position.x < 38f) {
			yield return null;
		}
		
		gui.HideTutorial();
		SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.MOVEMENT);
		SoManyMe.Preference.profile.Commit();
	}
	
	public override void OnSkipScene () {
		// Coroutines are stopped before OnEndScene runs, so the tutorial coroutine it starts is
		// kept. Calling them in the other order would cancel the tutorial.
		StopAllCoroutines();
		scene.EndScene();
		World.current.chat.EndScene();
		sound.RemoveAllSources(2f);
		OnEndScene();
	}
}
