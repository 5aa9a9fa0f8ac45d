using UnityEngine;

/// <summary>
/// Point on the camera path of the lava chase. When the chase camera passes it, Play sets off
/// what happens there: objects are shown, rock groups collapse and an animation plays.
/// </summary>
public class LavaWaypoint : MonoBehaviour {
	public Transform body;
	public GameObject[] activateOnPlay;
	public DestroyableGroup[] collapseOnPlay;
	public Animation clip;

	public void Play () {
		if (activateOnPlay != null) {
			for (int i = activateOnPlay.Length - 1; i >= 0; --i) {
				SMMTools.SetActive(activateOnPlay[i], true);
			}
		}
		if (collapseOnPlay != null) {
			for (int i = collapseOnPlay.Length - 1; i >= 0; --i) {
				collapseOnPlay[i].Explode();
			}
		}
		if (clip != null) {
			// Rewinds first, so a chase restarted after a reset plays it again from the start.
			clip.Stop();
			clip.Play();
		}
	}

	void OnDrawGizmos () {
		if (body == null) {
			return;
		}
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(body.position, 0.5f);
	}
}
