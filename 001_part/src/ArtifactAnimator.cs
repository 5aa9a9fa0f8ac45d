/*
 * Switches an artifact between its active and inactive looks. It plays an activate or deactivate
 * clip, then the matching idle clip, on a PauseAnimation, and shows or hides a set of extra
 * renderers.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class ArtifactAnimator : MonoBehaviour
{
	public Renderer[] activeOnlyPlanes;
    public PauseAnimation clip;
	public Transform chassis;
	
    private string idleOn = "idle-on";
    private string idleOff = "idle-off";
    private string activate = "activate";
    private string deactivate = "deactivate";

    public Vector3 disabledOffset = Vector3.zero;
    public Vector3 disabledScale = Vector3.one;
	
	private bool isVisibled;
	
	public IEnumerator SetActiveOnlyPlanes(bool visible)
	{
		isVisibled = visible;
		if (activeOnlyPlanes!=null && activeOnlyPlanes.Length>0)
		{
			// When enabling, SetEnabled starts this coroutine before it queues the idle clip, and
			// when disabling, after. With no earlier clip still queued, the planes therefore
			// appear at once on activation but hide only after the deactivate clip has ended.
			if (clip)
			{
				while (!clip.IsQueueEmpty()) yield return null;
			}
			for (int k=activeOnlyPlanes.Length-1; k>=0; k--)
			{
				Renderer rend = activeOnlyPlanes[k];
				rend.enabled = isVisibled;
			}
		}
	}
	
	public void SetEnabled (bool value)
	{
		if (value)
		{
			StartCoroutine(SetActiveOnlyPlanes(true));
			if (clip)
			{
				clip.Play(activate);
				clip.PlayQueued(idleOn);
			}
		}
		else
		{
			if (clip)
			{
				clip.Play(deactivate);
				clip.PlayQueued(idleOff);
			}
			StartCoroutine(SetActiveOnlyPlanes(false));
		}
	}
}
