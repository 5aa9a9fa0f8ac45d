using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Dialogue layer of a level (World.chat). A scene (BeginScene/EndScene) holds gameplay input in
/// cut-scene mode, shows chat characters at the bottom corners and can be skipped when it names its
/// ChatScene. A short scene only brings up the booth for one-line balloons. Say puts a line in the
/// top balloon over a speaker in the world and waits for the chat button.
/// </summary>
public class ChatBooth : MonoBehaviour {
	public ChatBalloon topBalloon = null;
	
	public Transform bottomLeftAnchor = null;
	public Transform bottomRightAnchor = null;
	
	/// <summary>
	/// The chat character that SpawnChatCharacter copies; kept switched off.
	/// </summary>
	public GameObject chatCharacterBlueprint = null;
	
	private GameObjectPool<ChatCharacter> mCharacterPool;
	private List<ChatCharacter> mCharacters = new List<ChatCharacter>();
	
	private ChatScene mScene;
	private Transform mSpeaker;
	
	/// <summary>
	/// Every public call switches the booth on first: TerminalBooth and the gates may find it off,
	/// and a switched-off object cannot run the coroutines.
	/// </summary>
	private void Open() {
		SMMTools.SetActive(gameObject, true);
	}
	
	#region Scenes
	
	public Coroutine BeginScene() {
		return BeginScene(null);
	}
	
	/// <summary>
	/// A null scene cannot be skipped.
	/// </summary>
	public Coroutine BeginScene(ChatScene scene) {
		Open();
		mScene = scene;
		GamePad.StartCutScene();
		return StartCoroutine(StepBeginScene());
	}
	
	private IEnumerator StepBeginScene() {
		// A line left over from a short scene does not carry into the dialogue.
		if (topBalloon.IsShowing()) {
			yield return topBalloon.HideBalloon();
		}
		mSpeaker = null;
	}
	
	/// <summary>
	/// Input and the skip are released at once; the characters of the scene go away in the
	/// coroutine, so a scene begun meanwhile keeps its own characters.
	/// </summary>
	public Coroutine EndScene() {
		Open();
		mScene = null;
		GamePad.EndCutScene();
		
		ChatCharacter[] characters = mCharacters.ToArray();
		mCharacters.Clear();
		return StartCoroutine(StepEndScene(characters));
	}
	
	private IEnumerator StepEndScene(ChatCharacter[] characters) {
		if (topBalloon.IsShowing()) {
			yield return topBalloon.HideBalloon();
		}
		mSpeaker = null;
		
		bool hiding = false;
		for (int i = characters.Length - 1; i >= 0; --i) {
			ChatCharacter character = characters[i];
			if (character == null) continue;
			if (character.IsShowing()) {
				character.HideCharacter();
				hiding = true;
			}
		}
		// The same 0.15 sec as the character's own hide animation.
		if (hiding) {
			yield return new WaitForSeconds(0.15f);
		}
		
		for (int i = characters.Length - 1; i >= 0; --i) {
			ReturnChatCharacter(characters[i]);
		}
	}
	
	public Coroutine BeginShortScene() {
		Open();
		return StartCoroutine(StepBeginShortScene());
	}
	
	private IEnumerator StepBeginShortScene() {
		if (topBalloon.IsShowing()) {
			yield return topBalloon.HideBalloon();
		}
		mSpeaker = null;
	}
	
	public Coroutine EndShortScene() {
		Open();
		return StartCoroutine(StepEndShortScene());
	}
	
	private IEnumerator StepEndShortScene() {
		if (topBalloon.IsShowing()) {
			yield return topBalloon.HideBalloon();
		}
		mSpeaker = null;
	}
	
	/// <summary>
	/// Checked after every Update, so the skip press (the pause key too) is not also read by the
	/// world as a pause once the cut scene ends.
	/// </summary>
	void LateUpdate() {
		if (mScene != null && GamePad.GetButtonDown(GamePad.BUTTON_SKIP)) {
			// Cleared first: the scene's skip ends the chat scene, which must not skip again.
			ChatScene scene = mScene;
			mScene = null;
			scene.OnSkipScene();
		}
		
		if (mSpeaker != null && topBalloon.IsShowing()) {
			PlaceTopBalloon();
		}
	}
	
	#endregion
	
	#region Say
	
	public Coroutine Say(Transform speaker, string text) {
		return Say(speaker, text, null);
	}
	
	public Coroutine Say(Transform speaker, string text, SFX sound) {
		Open();
		return StartCoroutine(StepSay(speaker, text, sound));
	}
	
	private IEnumerator StepSay(Transform speaker, string text, SFX sound) {
		// A chat character speaks in its own balloon.
		ChatCharacter character = speaker != null ? speaker.GetComponent<ChatCharacter>() : null;
		if (character != null) {
			yield return character.Say(text, sound);
			yield break;
		}
		
		// Only one balloon shows at a time, as between chat characters.
		ChatCharacter last = ChatCharacter.mLastSayChat;
		if (last != null && last.chatBalloon.IsShowing()) {
			last.HideChatBalloon();
		}
		
		mSpeaker = speaker;
		PlaceTopBalloon();
		
		if (sound != null) {
			World.current.PlayVoice(sound);
		}
		
		yield return topBalloon.Print(text);
		// The balloon stays up after the button; the caller or the end of the scene hides it.
		yield return StartCoroutine(topBalloon.StepWaitForButton());
	}
	
	/// <summary>
	/// Puts the top balloon on the speaker's point of the screen. Only the balloon's own transform
	/// moves, so an offset given to its body (LavaEndScene) is kept.
	/// </summary>
	private void PlaceTopBalloon() {
		if (mSpeaker == null) return;
		Camcorder camcorder = World.camera;
		if (camcorder == null || camcorder.mainCamera == null) return;
		Camera ui = camcorder.guiCamera;
		if (ui == null) return;
		
		Transform balloon = topBalloon.transform;
		Vector3 viewportPoint = camcorder.mainCamera.WorldToViewportPoint(mSpeaker.position);
		Vector3 p = ui.ViewportToWorldPoint(viewportPoint);
		p.z = balloon.position.z;
		balloon.position = p;
	}
	
	#endregion
	
	#region Chat characters
	
	private GameObjectPool<ChatCharacter> GetCharacterPool() {
		if (mCharacterPool == null) {
			mCharacterPool = new GameObjectPool<ChatCharacter>(4, LoadChatCharacterPrefab);
		}
		return mCharacterPool;
	}
	
	private GameObject LoadChatCharacterPrefab(int poolIndex) {
		if (chatCharacterBlueprint == null) {
			Debug.LogError("chat:missing chat character blueprint");
		}
		return chatCharacterBlueprint;
	}
	
	private Transform GetAnchor(ChatAnchor anchor) {
		switch (anchor) {
		case ChatAnchor.BottomRight:
			return bottomRightAnchor;
		default:
			return bottomLeftAnchor;
		}
	}
	
	/// <summary>
	/// The character comes hidden: its first line (or ShowCharacter) brings it up.
	/// </summary>
	public ChatCharacter SpawnChatCharacter(int characterKey, ChatAnchor anchor) {
		Open();
		Transform parent = GetAnchor(anchor);
		
		ChatCharacter character = GetCharacterPool().Spawn(0, parent.position, parent.rotation);
		Transform t = character.transform;
		t.parent = parent;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = chatCharacterBlueprint.transform.localScale;
		
		SMMTools.SetActive(character.gameObject, true);
		character.OnRegister();
		character.SetCharacter(characterKey);
		
		mCharacters.Add(character);
		return character;
	}
	
	public void DespawnChatCharacter(ChatCharacter character) {
		if (character == null) return;
		// Characters already returned by EndScene are left alone.
		if (!mCharacters.Remove(character)) return;
		ReturnChatCharacter(character);
	}
	
	private void ReturnChatCharacter(ChatCharacter character) {
		if (character == null) return;
		if (ChatCharacter.mLastSayChat == character) {
			ChatCharacter.mLastSayChat = null;
		}
		character.OnUnregister();
		SMMTools.SetActive(character.gameObject, false);
		// Cleared while off, so a reused character does not show the last speaker's name again
		// when it comes back on.
		character.speakerLabel.text = string.Empty;
		GetCharacterPool().Despawn(character);
	}
	
	#endregion
}
