/*
 * Exit gate that turns a button press into a level change. The press runs StepPlay, and mHasPress
 * keeps it from running twice. Without the FIRST_ARTIFACT story, it plays a short blocking line
 * and rearms the button. Otherwise StepWarp, also reachable through Warp, locks input in a
 * cutscene and may hand a key to keyHolder. It then opens the gate, flies the player agents into
 * target and loads levelName one second later.
 */
using UnityEngine;
using System.Collections;

public class PortalGate : MonoBehaviour {
	
	public ButtonTrigger button;
	public string levelName = "home";
	public int gateCode;
	public ParticleSystem particle;
	public Transform keyHolder;
	private bool mHasPress;

	void Awake ()
	{
		button.mOnPressButton = OnPressButton;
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
	
	IEnumerator StepPlay ()
	{
		if (!SoManyMe.Preference.profile.HasEarnStory(SoManyMe.Story.FIRST_ARTIFACT))
		{
			button.enabled = false;
			GamePad.StartCutScene();
			World.current.player.cockpit.Reset();
			ChatBooth chat = World.current.chat;
			yield return chat.BeginShortScene();
			yield return chat.Say (World.current.player.body, "This place looks interesting. We better explore it before go back.");
			yield return chat.EndShortScene();
			GamePad.EndCutScene();
			button.enabled = true;
			// Cleared only on this path, so the button can be pressed again after the line.
			mHasPress = false ;
			yield break;
		}

		if (gateCode == 1)
		{
		}
		
		yield return StartCoroutine(StepWarp());
	}
	
	public Coroutine Warp ()
	{
		return StartCoroutine(StepWarp());
	}
	
	IEnumerator StepFlyIn(Agent agent)
	{
		if (agent.collider != null)
		{
			agent.collider.enabled = false;
		}
		agent.StartManualControl();
		Vector3 p = agent.body.position;
		float x = body.position.x;
		Quaternion r = Quaternion.identity;
		float rs = rotateSpeed;
		// The spin direction is picked at random; r accumulates rotateSpeed degrees per second.
		if (Random.value < 0.5f)
		{
			rs *= -1;
		}
		Vector3 start = agent.body.position;
		Vector3 end = target.position;
		float timer = 0;
		while (true)
		{
			float deltaTime = Time.deltaTime;
			timer += deltaTime;
			// The flight takes one second: at 0.5 s the agent is halfway to target at half scale.
			float progress = Mathf.Clamp01(timer / 1);
			p = Vector3.Lerp(start, end, progress);
			
			agent.body.localScale = new Vector3(1 - progress, 1 - progress, 1);

			agent.body.position = p;
			
			r = Quaternion.Euler(0, 0, rs * deltaTime) * r;
			agent.body.rotation = r;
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
			// Fargos start one at a time, 0.3 seconds apart, each flying on its own coroutine.
			for (int i = 0; i < World.current.mFargos.Count; i++) 
			{
				StartCoroutine(StepFlyIn(World.current.mFargos[i]));
				yield return new WaitForSeconds(0.3f);
			}
		}
	}
	
	public Transform body;
	public Transform target;
	public Animation clip;
	public float rotateSpeed = 200;
	
	private bool mOpened;
	
	public void OpenGate ()
	{
		// Repeated calls do nothing until CloseGate clears mOpened, so the opening animation is
		// not restarted.
		if (mOpened)
		{
			return;
		}
		mOpened = true;
		clip.CrossFade("LV0_home_rainbow_gate_opening");
		clip.CrossFadeQueued("LV0_home_rainbow_gate_openned");
	}
	
	public void CloseGate()
	{
		mOpened = false;
		clip.Play("LV0_home_rainbow_gate_closing");
		clip.CrossFadeQueued("LV0_home_rainbow_gate_closed");		
	}
		
	IEnumerator StepWarp ()
	{
		GamePad.StartCutScene();
		World.camera.BeginControlCamera();
		
		Fargo fargo = World.current.fargo;
		if (fargo != null &&
			fargo.key != null && 
			fargo.key.keyCode == 11)
		{
			IKey key = fargo.ReleaseKey();
			key.PlaceKey(keyHolder);
			World.current.SpawnAgent(Family.FX_FIREWORK, keyHolder.position, Quaternion.identity);
			yield return new WaitForSeconds(1);
		}
		
		audio.Play();
		OpenGate();
		
		// Not waited on: the level loads one second after this, however many agents are still
		// flying.
		StartCoroutine(TeleportPlayerIn());
		
		yield return new WaitForSeconds(1);
		World.current.LoadLevel(levelName);
	}
}
