/*
 * Handles the rainbow gate: a trigger starts StepPlay when idle. If the player holds the matching
 * key or has the Rainbow Key artifact, Filo carries it to the gate, the gate opens, every Fargo
 * flies in and the home level loads. Otherwise the first visit plays a short talk pointing the
 * camera at the key. mState keeps the trigger from starting a second run while one is playing. A
 * skip may show the key afterwards through StepAfterSkipScene.
 */
using UnityEngine;
using System.Collections;

using SoManyMe;

public class RainbowKeyScene : ChatScene
{
	const int STATE_IDLE = 0;
	const int STATE_PLAYING = 1;
	
	public bool debug = false;
	public Transform doorTarget;
	public Transform keyTarget;
	public RainbowGate gate;
	public Keycard keycard;
	
	/// <summary>
	/// Set once the camera has shown the key; StepAfterSkipScene uses it so a skip still shows the
	/// key exactly once.
	/// </summary>
	bool mHasShowKey = false;
	/// <summary>
	/// Limits the hint dialogue to one time per scene object; it is not saved to the profile.
	/// </summary>
	bool mHasTalkAboutKey = false;
	int mState = STATE_IDLE;
	public SFX fireworksSound;
	public SFXSet sound;
	public FiloVoice filoVoice;
	public BrainyVoice brainyVoice;
	
	/// <summary>
	/// Any collider entering starts the scene, but only from STATE_IDLE, so re-entering mid-scene
	/// does nothing.
	/// </summary>
	void OnTriggerEnter (Collider collider)
	{
		if (mState == STATE_IDLE)
		{
			mState = STATE_PLAYING;
			StartCoroutine(StepPlay());
		}
	}
	
	override public IEnumerator StepPlay ()
	{
		gate.collider.enabled = false;
		mState = STATE_PLAYING;
		ChatBooth chat = World.current.chat;
		Fargo player = World.current.fargo;
		bool isHoldingKey = false;
		
		/// check key
		if (player.key != null && player.key.keyCode == 209)
		{
			isHoldingKey = true;
		}
		/// or if fargos has keycard
		else if ((Preference.profile.GetArtifactStatus(SoManyMe.Artifact.RAINBOW_KEY) & SoManyMe.Artifact.IN_INVENTORY) > 0)
		{
			/// place keycard at fargo
			keycard.SetPosition(player.origin);
			isHoldingKey = true;
		}
		
		if (isHoldingKey)
		{
			yield return chat.BeginScene(null);
			
			player.StartManualControl();
			World.camera.FlyTo(doorTarget, 3);
			
			ChatCharacter filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, ChatAnchor.BottomLeft);
			yield return filoChat.Say(Localized.Text("Here we go!"));
			filoChat.HideCharacter();
			player.StopManualControl();
			
			Fargo filo = World.current.FindFargo(SoManyMe.Character.FILO);
			filo.StartManualControl();
			// The key must end up with Filo, so it is handed over when the current player is
			// another Fargo.
			if (player != filo)
			{
				IKey key = player.ReleaseKey();
				filo.OnPassKey(key);
			}
			World.current.ChangeFargoLeader(filo);
			
			yield return filo.WalkAndJumpTo(gate.body.position.x);
			
			int status = Preference.profile.GetArtifactStatus(SoManyMe.Artifact.RAINBOW_KEY);
			
			// The inventory flag is written only when not already set, so a repeat visit does not
			// commit again.
			if ((status & SoManyMe.Artifact.IN_INVENTORY) == 0)
			{
				Preference.profile.SetArtifactStatus(SoManyMe.Artifact.RAINBOW_KEY, SoManyMe.Artifact.IN_INVENTORY);
				Preference.profile.Commit();
			}
			
			IKey k = filo.ReleaseKey();
			k.PlaceKey(gate.keyHolder);
			sound.Play(fireworksSound);
			World.current.SpawnAgent(Family.FX_FIREWORK, gate.keyHolder.position, Quaternion.identity);
			yield return new WaitForSeconds(1);
			gate.OpenGate();
			
			// Every Fargo except index 0 flies in, 0.3 s apart; index 0 flies in only after the
			// "Wait for me!" line.
			for (int i = 1; i < World.current.mFargos.Count; ++i)
			{
				StartCoroutine(gate.StepFlyIn(World.current.mFargos[i]));
				yield return new WaitForSeconds(0.3f);
			}
			
			filo.FaceTo(gate.body.position);
			yield return new WaitForSeconds(1);
			yield return filoChat.Say(Localized.Text("Wait for me!"));
			filoChat.HideCharacter();
			
			StartCoroutine(gate.StepFlyIn(World.current.mFargos[0]));
			yield return new WaitForSeconds(1);
			gate.CloseGate();
			
			// The home level load is started, and the camera and controls are restored only after
			// a 10 s wait.
			World.current.LoadLevel("home");
			yield return new WaitForSeconds(10);
			World.camera.Resume();
			yield return chat.EndScene();
			World.current.RestoreFargoControls();
		}
		else if (!mHasTalkAboutKey)
		{
			mHasTalkAboutKey = true;
			yield return chat.BeginScene(this);

			Vector3 p = World.current.player.origin;
			World.camera.FlyTo(doorTarget, 3);
			yield return new WaitForSeconds(1);
			
			Fargo filo = World.current.fargo;
			filo.StartManualControl();
			
			ChatCharacter filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, ChatAnchor.BottomLeft);
			yield return filoChat.Say(Localized.Text("What is that? Look like a door or something."), filoVoice.curious);
			filoChat.HideCharacter();
			
			Fargo brainy = World.current.FindFargo(SoManyMe.Character.BRAINY_ME);
			ChatCharacter brainyChat = chat.SpawnChatCharacter(SoManyMe.Character.BRAINY_ME, ChatAnchor.BottomRight);
			World.camera.FlyTo(keyTarget, 2);
			yield return brainyChat.Say(Localized.Text("I saw a key over there, its color is pretty matches to that thing."), brainyVoice.angry);
			brainyChat.HideCharacter();
			
			mHasShowKey = true;
			World.camera.Resume();
			yield return chat.EndScene();
			World.current.RestoreFargoControls();
		}
		
		// Back to idle so the trigger can start the scene again, for example after the hint when
		// the key is still missing.
		mState = STATE_IDLE;
	}
	
	/// <summary>
	/// After a skip, shows the key for 2 s unless it was already shown.
	/// </summary>
	IEnumerator StepAfterSkipScene ()
	{
		if (!mHasShowKey)
		{
			mHasShowKey = true;
			GamePad.StartCutScene();
			World.camera.FlyTo(keyTarget, 2);
			yield return new WaitForSeconds(2.0f);
			World.camera.Resume();
			GamePad.EndCutScene();
			World.current.RestoreFargoControls();
		}
	}
	
	override public void OnSkipScene ()
	{
		mState = STATE_IDLE;
		StopAllCoroutines();
		base.OnSkipScene();
		World.camera.Resume();
		World.current.RestoreFargoControls();
		StartCoroutine(StepAfterSkipScene());
	}
}
