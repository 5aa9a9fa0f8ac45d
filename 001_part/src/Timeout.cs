using System.Collections;
using UnityEngine;
public class Timeout : MonoBehaviour {
    public float timeout = 3;
    public virtual void Start() {
        // straight forward : wait for a moment and kill myself
        StartCoroutine_Auto(CountDown());
    }
    public virtual IEnumerator CountDown() {
        yield return new WaitForSeconds(timeout);
        // OnDeath reaches this object's scripts before it is destroyed. A missing receiver is
        // allowed.
        SendMessage("OnDeath", SendMessageOptions.DontRequireReceiver);
        Destroy(gameObject);
    }
    public virtual void OnReuseEntity() {
        // Restarts the full timeout instead of running a second countdown alongside the first.
        StopAllCoroutines();
        StartCoroutine_Auto(CountDown());
    }
}
/** 
	OnReuseEntity : entity restarts its activation cycle and 
	CountDown() starts it again. Can be used for pooling entity. 
*/
