/*
 * After one frame, turns on the debug flag of every fargo in the current world.
 */
using UnityEngine;

/// <summary>
/// Test fargo slope.
/// </summary>
public class TestFargoSlope : MonoBehaviour
{
    // ------------------------------------------------------------
    private System.Collections.IEnumerator Start()
    {
        yield return null;

        foreach (var fargo in World.current.mFargos)
        {
            fargo.debug = true;
        }
    }
}
