/*
 * Entry gate to a bonus level. Its eyes show which of that level's coins the profile already
 * holds, and pressing its button warps the player into the gate and loads levelName. Awake wires
 * the ButtonTrigger and lights the eyes, and LockGate and UnlockGate swap the looping clip and
 * enable or disable the button. The warp starts a cut-scene, shrinks the player or each Fargo
 * toward target while spinning, and loads the level after one second. While anything stays in its
 * trigger, the gate keeps asking BonusGateBooth to show it.
 */
using UnityEngine;
using System.Collections;

public class BonusGate : MonoBehaviour 
{
	public ButtonTrigger	button;
	public GameObject[]		eyes;

	private bool mHasPress;

	public Transform		body;
	public Transform		target;
	public Animation		clip;
	public bool				randomClipTime;
	public float			rotateSpeed = 200;
	
	private bool mOpened;

	public SFXSet			sound;
	public SFX				warpSound;
	
	[HideInInspector] public float	clipTime;
	
	public string levelName = "home";
	
	////////////////////////////////////////////////////////////////////////////////
	/// Life Cycle
	
	// Use this for initialization
	void Awake () 
	{
		button.mOnPressButton = OnPressButton;
		// The eyes are read from the profile only here, so they reflect what was saved when the
		// gate woke.
		ReloadEyes();
	}
	
	public void LockGate() 
	{
		PlayClip("Sleep");
		// A disabled ButtonTrigger makes PressButton return early, which locks the gate.
		button.enabled = false;
	}
	
	public void UnlockGate() 
	{
		PlayClip("Default Take");
		button.enabled = true;
	}
	
	void ReloadEyes ()
	{
		var profile = SoManyMe.Preference.profile;
		// The key is taken from levelName, the destination, not from the level the gate stands in.
		var levelKey = SoManyMe.Level.GetLevelKey(levelName);
		
		// Coin ids 0 and 1 are fixed, so eyes needs at least two entries; eye i lights when coin i
		// of levelName is held.
		for (int i = 0; i <= 1; i++) 
		{
			SMMTools.SetActive(eyes[i], profile.HasAcquiredLevelCoin(levelKey, i));
		}
	}
	
	public void PlayClip (string name)
	{
		clip.Stop();

		AnimationState state = clip[name];
		
		// With randomClipTime each call picks a new start phase between 0 and 1; otherwise the
		// stored clipTime is reused.
		if (randomClipTime)
		{
			clipTime = Random.value;
		}
		
		state.wrapMode = WrapMode.Loop;
		state.normalizedTime = clipTime;
		state.enabled = true;
		
		clip.Play(name);
		// Sample applies the chosen normalizedTime at once, so the pose is correct on this frame.
		clip.Sample();
		
		state.enabled = true;
	}
	
	////////////////////////////////////////////////////////////////////////////////
	/// EVENT
	
	private void OnPressButton ()
	{
		if (mHasPress) 
		{
			return;
		}
		mHasPress = true;

		StartCoroutine(StepPlay());
	}
	
	private IEnumerator StepPlay() 
	{
		yield return StartCoroutine(StepWarp());
	}

	////////////////////////////////////////////////////////////////////////////////
	/// PUBLIC
	
	public Coroutine Warp ()
	{
		return StartCoroutine(StepWarp());
	}

	////////////////////////////////////////////////////////////////////////////////
	/// Teleport

	IEnumerator StepFlyIn(Agent agent)
	{
		if (agent.collider != null) {
			agent.collider.enabled = false;
		}
		agent.StartManualControl();
		
		var position = agent.body.position;
		var startx = body.position.x;
		var direction = Quaternion.identity;
		var rotate = rotateSpeed;
		if (Random.value < 0.5f) {
			rotate *= -1;
		}
		
		const float kFlySpeed = 1;
		Vector3 p0 = agent.body.position;
		Vector3 p1 = target.position;
		float timer = 0;
		
		while (true)
		{
			float deltaTime = Time.deltaTime;
			timer += deltaTime;
			
			// r runs from 0 to 1 over kFlySpeed seconds. At 0.5 s the agent is halfway to target
			// at half scale, and after 1 s it stays at target with zero x and y scale.
			var r = Mathf.Clamp01(timer / kFlySpeed);
			position = Vector3.Lerp(p0, p1, r);
			agent.body.localScale = new Vector3(1 - r, 1 - r, 1);
			
			agent.body.position = position;
			
			direction = Quaternion.Euler(0, 0, rotate * deltaTime) * direction;
			agent.body.rotation = direction;
			
			yield return null;
		}
	}
	
	IEnumerator TeleportPlayerIn()
	{
		// Only the dragola flies in when it is the player; otherwise every Fargo flies in, 0.3 s
		// apart.
		if (World.current.player == World.current.dragola)
		{
			StartCoroutine(StepFlyIn(World.current.dragola));
		}
		else
		{
			foreach (var item in World.current.mFargos)
			{
				StartCoroutine(StepFlyIn(item));
				
				yield return new WaitForSeconds(0.3f);
			}
		}
	}
	
	////////////////////////////////////////////////////////////////////////////////
	/// Animation
	
	public void OpenGate ()
	{
		if (mOpened) {
			return;
		}
		mOpened = true;
	}
	
	public void CloseGate ()
	{
		mOpened = false;
	}
	
	IEnumerator StepWarp ()
	{
		GamePad.StartCutScene();
		World.camera.BeginControlCamera();

		sound.Play(warpSound);
		OpenGate();
		
		StartCoroutine(TeleportPlayerIn());
		
		// The level loads one second after the warp starts, even if some Fargos have not begun
		// flying yet.
		yield return new WaitForSeconds(1f);
		
		sound.RemoveAllSources();

		World.current.LoadLevel(levelName);
	}
	
	////////////////////////////////////////////////////////////////////////////////
	/// TEST
	
	private void OnTriggerEnter (Collider collider)
	{
		BonusGateBooth.current.ShowBonusGateBooth(this);
	}
	
	private void OnTriggerStay (Collider collider)
	{
		// Repeats every frame that something overlaps, so the booth keeps being pointed at this
		// gate.
		BonusGateBooth.current.ShowBonusGateBooth(this);
	}
}
