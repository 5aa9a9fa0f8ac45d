using UnityEngine;
using System.Collections;

public class TestJuggernautHighJump : MonoBehaviour
{
    public Juggernaut juggernaut;
    public Transform a;
    public Transform b;

    // ------------------------------------------------------------
    private IEnumerator Start()
    {
        // take manual control
        juggernaut.StartManualControl();

        // wait
        yield return new WaitForSeconds(1.0f);

        juggernaut.FaceTo(a.position);
        // Waits one frame so the facing takes effect before the jump starts.
        yield return null; // wait a frame to face
        yield return juggernaut.JumpTo(a.position);

        // wait
        yield return new WaitForSeconds(1.0f);

        juggernaut.FaceTo(b.position);
        yield return null;  // wait a frame to face
        yield return juggernaut.JumpTo(b.position);
    }
}
