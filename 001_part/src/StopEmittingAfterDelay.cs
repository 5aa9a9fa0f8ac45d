using System.Collections;
using UnityEngine;
public class StopEmittingAfterDelay : MonoBehaviour {
    public float delay = 0.1f; /** time to let the emitter actually emit before setting it off  */
    // turns off the emitter by setting emit to false after a delay
    public virtual IEnumerator Main() {
        // Emission runs for delay seconds (0.1 by default) before it is switched off.
        yield return new WaitForSeconds(delay);
        particleEmitter.emit = false;
    }
}
