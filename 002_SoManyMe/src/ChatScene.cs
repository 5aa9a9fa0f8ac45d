/*
 * Base for scripted chat scenes: Play runs the overridable StepPlay coroutine, and skipping ends
 * the world's current chat scene.
 */
using UnityEngine;
using System.Collections;

public class ChatScene : MonoBehaviour
{
	public virtual IEnumerator StepPlay () {
		yield return null;
	}

	public Coroutine Play () {
		return StartCoroutine(StepPlay());
	}
	
	public virtual void OnSkipScene () {
		World.current.chat.EndScene();
	}
}
