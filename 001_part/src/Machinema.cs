/*
 * Broadcasts OnMachinema on its own object when a collider enters it or autoStart is set, but only
 * once it has been activated. Objects chain through next: Awake tells the next object that this
 * one is its previous, Next activates the following link, and playing a link deactivates its
 * previous one. With isOneTime, hasPlayed limits a link to one broadcast until OnResetLevel clears
 * the flag.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class Machinema : MonoBehaviour
{
    private bool hasPlayed;
    private Texture curtainUpperTexture;
    private Texture curtainLowerTexture;
    private float curtainPosition;
    private float curtainHeight = 250;
    public bool autoStart;
    public bool isLocked;
    public bool isActivated;
    public bool isOneTime = true;
    public GameObject next;
    public GameObject previous;

    public void Activate ()
    {
        isActivated = true;
        SendMessage("DidActivate", SendMessageOptions.DontRequireReceiver);
    }

    public void Deactivate ()
    {
        SendMessage("DidDeactivate", SendMessageOptions.DontRequireReceiver);
        isActivated = false;
    }

    public void Next ()
    {
        if (next) next.SendMessage("Activate", SendMessageOptions.DontRequireReceiver);
    }

    public void Awake ()
    {
        if (next) next.SendMessage("SetPrevious", gameObject, SendMessageOptions.DontRequireReceiver);
        if (isActivated) Activate();
    }

    public void SetPrevious (GameObject sender)
    {
        previous = sender;
    }

    public IEnumerator Start ()
    {
        if (autoStart)
        {
            yield return null;
            StartCoroutine(Play());
        }
    }

    public void OnResetLevel () { hasPlayed = false;}

    public void OnTriggerEnter (Collider collider)
    {
        if (!enabled) return;
        StartCoroutine(Play());
    }

    public IEnumerator Play ()
    {
        // An inactive link does nothing, even when triggered; it must first receive Activate, for
        // example through the previous link's Next.
        if (isActivated)
        {
            // Deactive previous one
            if (previous) previous.SendMessage("Deactivate", gameObject, SendMessageOptions.DontRequireReceiver);
            // Block repeatitive machinemas
            if (hasPlayed && isOneTime)
            {
            }
            else
            {
                // hasPlayed is set before broadcasting, so a one-time link ignores later triggers
                // until OnResetLevel.
                hasPlayed = true;
                SendMessage("OnMachinema", this, SendMessageOptions.DontRequireReceiver);
            }
            yield return null;
        }
    }

    public void OnDrawGizmos ()
    {
		Gizmos.color = new Color(1,0,1,1);
        Gizmos.DrawIcon (transform.position, "machinema.png");
		Transform _transform = transform;
		// The rect is centred on the position and sized by localScale in x and y, so the outline
		// matches a unit square scaled by the transform, ignoring rotation and z.
		Rect rect = new Rect(
			_transform.position.x - _transform.localScale.x/2,
			_transform.position.y - _transform.localScale.y/2,
			_transform.localScale.x,
			_transform.localScale.y
		);
		Vector3 tl = new Vector3(rect.xMin, rect.yMax,0);
		Vector3 bl = new Vector3(rect.xMin, rect.yMin,0);
		Vector3 br = new Vector3(rect.xMax, rect.yMax,0);
		Vector3 tr = new Vector3(rect.xMax, rect.yMin,0);
		Gizmos.DrawLine(tl,bl);
		Gizmos.DrawLine(bl,tr);
		Gizmos.DrawLine(tr,br);
		Gizmos.DrawLine(br,tl);
    }
}
