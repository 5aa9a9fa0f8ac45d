/*
 * After one second, takes manual control of the world's player fargo and yields on its
 * walk-and-jump call with 80.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Test fargo walk and jump.
/// </summary>
public class TestFargoWalkAndJump : MonoBehaviour
{
    // ------------------------------------------------------------
    private IEnumerator Start()
    {
        yield return new WaitForSeconds(1.0f);

        var player = World.current.fargo;

        player.StartManualControl();
        yield return player.WalkAndJumpTo(80f);
    }
}
