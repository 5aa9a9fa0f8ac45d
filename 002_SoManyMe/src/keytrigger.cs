/*
 * Acts as a key slot. It notifies agents that enter its trigger, holds at most one IKey placed at
 * placeholder, and fires mOnKeyInsert or mOnKeyRelease as keys are inserted and released.
 */
using UnityEngine;

public class KeyTrigger : MonoBehaviour {
    public delegate void VoidEventHandler();
    public VoidEventHandler mOnKeyInsert;
    public VoidEventHandler mOnKeyRelease;
    public int keycode;
    public Transform placeholder;
    private Agent mLastAgent;
    private Collider mLastCollider;
    private IKey mKey;
    public bool CanAcceptKey(IKey key) {
        return keycode == key.keyCode;
    }
    void OnTriggerEnter(Collider collider) {
        // No agent is notified while a key is held.
        if (mKey != null) return;
        // GetComponent runs only when a different collider enters; otherwise the cached agent is
        // reused.
        if (mLastCollider != collider) {
            mLastCollider = collider;
            mLastAgent = mLastCollider.GetComponent<Agent>();
        }
        if (mLastAgent != null) {
            mLastAgent.OnTouchKeyTrigger(this);
        }
    }
    public IKey key { get { return mKey; } }
    public void InsertKey(IKey keycard) {
        if (keycard == null) {
            return;
        }
        // Any key already held is released first, so mOnKeyRelease fires before mOnKeyInsert.
        ReleaseKey();
        mKey = keycard;
        keycard.PlaceKey(placeholder);
        if (mOnKeyInsert != null) {
            mOnKeyInsert();
        }
    }
    public void ReleaseKey() {
        if (mKey != null) {
            mKey.ReleaseKey();
            mKey = null;
            if (mOnKeyRelease != null) {
                mOnKeyRelease();
            }
        }
    }
}
