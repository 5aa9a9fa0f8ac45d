/*
 * Shows an animated marker over an agent until a timeout, then removes itself. AttachTo stores the
 * agent and offset, activates the object and starts StepAttachTo. Update then pins the body to the
 * agent's origin plus offset every frame until OnUnregister clears the agent. The coroutine plays
 * "show", holds, plays "hide", deactivates the object and despawns it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Emoticon : Agent
{
	public Animation clip;
	public PixelScale pixelScale;

	private Agent mAgent;
	private Vector3 mOffset;

	public Coroutine AttachTo(Agent agent, Vector3 offset, float timeout)
	{
		pixelScale.ReloadPixelScale();

		mAgent = agent;
		mOffset = offset;
		SMMTools.SetActive(gameObject, true);

		return StartCoroutine(StepAttachTo(agent, offset, timeout));
	}

	public override void OnUnregister()
	{
		mAgent = null;
		base.OnUnregister();
	}
	
	private void Update()
	{
		if (mAgent != null) {
			body.position = mAgent.origin + mOffset;
		}
	}

	private IEnumerator StepAttachTo(Agent agent, Vector3 offset, float timeout)
	{
		clip.Play("show");
		yield return new WaitForSeconds(0.3f);

		if (agent == null) {
			yield return new WaitForSeconds(timeout);
		} else {
			// The timeout counts from after the 0.3 s show. The hold ends early once the agent is
			// destroyed or its game object is inactive.
			float timer = 0f;
			while(timer < timeout) {
				timer += Time.deltaTime;
				if (agent == null) {
					break;
				}
				if (SMMTools.GetActive(agent.gameObject) == false) {
					break;
				}
				yield return null;
			}
		}

		clip.Play("hide");
		yield return new WaitForSeconds(0.3f);
		
		SMMTools.SetActive(gameObject, false);
		World.current.DespawnAgent(this);
	}
}
