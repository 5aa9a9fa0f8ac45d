/*
 * Gate to the castle lobby. Pressing its button runs a warp that opens the door animation, shrinks
 * the player or each Fargo into target, and loads castlelobby after one second. The open clip is
 * clamped, and the sign of its speed sets the direction, so OpenGate plays it forward and
 * CloseGate plays it back from its current point. LockGate and UnlockGate toggle this object's
 * collider and the idle animation, and mHasPress limits the button to one warp.
 */
using UnityEngine;
using System.Collections;

public class ClockTower : MonoBehaviour
{
	public Animation	clip;
	public Animation	idleClip;
	public ButtonTrigger	button;
	
	AnimationState mOpenClip;
	bool mHasPress;
	bool mOpened;

	public SFXSet		sound;
	public SFX			warpSound;

	public Transform	body;
	public Transform	target;
	public float		rotateSpeed = 200;
	
	public GameObject clockAmbient;

	void Start ()
	{
		button.mOnPressButton = OnPressButton;
		ReloadClip();
	}

	public void PlayAmbient ()
	{
		clockAmbient.SetActive(true);
	}

	void ReloadClip ()
	{
		mOpenClip = clip["open"];
		mOpenClip.wrapMode = WrapMode.ClampForever;
		mOpenClip.speed = -1; // we will reverse it
	}
	
	void OnPressButton ()
	{
		if (mHasPress) 
		{
			return;
		}
		mHasPress = true;
		
		StartCoroutine(StepPlay());
	}
	
	////////////////////////////////////////////////////////////////////////////////
	/// Animation
	
	public void OpenGate ()
	{
		if (mOpened) {
			return;
		}
		mOpened = true;
		
		if (mOpenClip == null) {
			mOpenClip = clip["open"];
		}
		
		// Reverse playback can leave time below zero, so time is moved back to 0 before playing
		// forward.
		if (mOpenClip.time < 0) {
			mOpenClip.time = 0;
		}
		
		mOpenClip.speed = 1;
		clip.Play("open");
	}
	
	public void CloseGate ()
	{
		mOpened = false;
		
		// Forward ClampForever playback lets time grow past length, so time is pulled back to
		// length and the reverse starts at once.
		if (mOpenClip.time > mOpenClip.length) {
			mOpenClip.time = mOpenClip.length;
		}
		
		mOpenClip.speed = -1;
		clip.Play("open");
	}

	IEnumerator StepPlay() 
	{
		yield return StartCoroutine(StepWarp());
	}

	////////////////////////////////////////////////////////////////////////////////
	/// PUBLIC
	
	public Coroutine Warp ()
	{
		return StartCoroutine(StepWarp());
	}
	
	public void UnlockGate ()
	{
		collider.enabled = true;
		idleClip.Play();
	}
	
	public void LockGate ()
	{
		collider.enabled = false;
		idleClip.Stop();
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

	private IEnumerator StepWarp ()
	{
		GamePad.StartCutScene();
		World.camera.BeginControlCamera();

		sound.Play(warpSound);
		// The sound cleanup is requested at the start of the warp, not after the wait as in the
		// bonus gates.
		sound.RemoveAllSources(2);
		OpenGate();
		
		StartCoroutine(TeleportPlayerIn());
		
		yield return new WaitForSeconds(1);

		// The destination is fixed here; this gate has no levelName field.
		World.current.LoadLevel("castlelobby");
	}
}
