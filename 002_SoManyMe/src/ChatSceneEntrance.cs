/*
 * One-shot trigger that starts its ChatScene's StepPlay when anything enters, deactivating itself
 * first so it fires only once.
 */
using UnityEngine;

public class ChatSceneEntrance : MonoBehaviour
{
	public ChatScene scene;
	
	////////////////////////////////////////////////////////////////////////////////
	/// Life Cycle

	public void OnTriggerEnter (Collider collider) 
	{
		SMMTools.SetActive(gameObject, false);
		
		// The coroutine runs on the scene's behaviour because this object was just deactivated and
		// cannot run coroutines.
		scene.StartCoroutine(scene.StepPlay());
	}
	
	////////////////////////////////////////////////////////////////////////////////
	/// Editor
	
	void OnDrawGizmos() 
	{
		Gizmos.DrawIcon(transform.position + Vector3.up, "machinema.png");
		
		// A missing scene is drawn as a solid red box so it stands out in the editor.
		if (scene == null) {
			Color color = Color.red;
			color.a = 0.5f;
			Gizmos.color = color;
			Gizmos.DrawCube(transform.position + Vector3.up * transform.localScale.y / 2, transform.localScale);
		} else {
			Gizmos.color = new Color(1, 0, 1, 1);
			Gizmos.DrawWireCube(transform.position + Vector3.up * transform.localScale.y / 2, transform.localScale);
		}
	}
}
