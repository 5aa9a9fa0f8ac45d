/*
 * A gate that warps the player home. The first press of its button starts a cutscene, takes camera
 * control, plays the warp sound and flies the player in, then after one second clears its sounds
 * and loads the "home" level.
 */
using UnityEngine;
using System.Collections;

public class HomeGate : MonoBehaviour {


	public ButtonTrigger button;

	private bool mHasPress;

	public Transform body;

	public Transform target;

	public SFXSet sound;

	public SFX warpSound;

	public float rotateSpeed = 200f;

	void Start()
	{
		button.mOnPressButton = OnPressButton;
	}

	private void OnPressButton()
	{
		if (mHasPress)
		{
			return;
		}

		mHasPress = true;

		StartCoroutine(StepWarp());
	}

	private IEnumerator StepFlyIn(Agent agent)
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

		// Half the time the spin runs the other way.
		if (Random.value < 0.5f)
		{
			rs *= -1;
		}

		
		Vector3 s = agent.body.position;

		Vector3 t = target.position;
		
		float timer = 0;
		
		// The loop has no exit, so after one second it keeps the agent at the target at zero
		// scale, still spinning.
		while (true)
		{
			float dt = Time.deltaTime;
			
			timer += dt;
			
			float progress = Mathf.Clamp01(timer / 1f);

			p = Vector3.Lerp(s, t, progress);
			
        	agent.body.localScale = new Vector3(1 - progress, 1 - progress, 1f);
			agent.body.position = p;

			// rs is in degrees per second, so at 200 each frame turns the agent by 200 * dt
			// degrees.
			r = Quaternion.Euler(0, 0, rs * dt) * r;

			agent.body.rotation = r;

			yield return null;
		}
	}

	private IEnumerator TeleportPlayerIn()
	{

		if (World.current.player == World.current.dragola)
		{
			StartCoroutine(StepFlyIn(World.current.dragola));
		}
		else
		{
			for (int i = 0; i < World.current.mFargos.Count; i ++)
			{
				StartCoroutine(StepFlyIn(World.current.mFargos[i]));
				// Agent i starts at 0.3 * i seconds, so a fourth agent starts at 0.9 s, just
				// before LoadLevel at 1 s.
				yield return new WaitForSeconds(0.3f);
			}
		}
	}

	private IEnumerator StepWarp()
	{
		GamePad.StartCutScene();
		World.camera.BeginControlCamera();

		Turntable.shared.PlaySound(warpSound);
		StartCoroutine(TeleportPlayerIn());
		
		yield return new WaitForSeconds(1f);
		sound.RemoveAllSources();

		World.current.LoadLevel("home");
	}
}
