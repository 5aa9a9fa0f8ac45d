/*
 * Passes its WalkSound call on to the linked Tankie's PlayMoveSound.
 */
using UnityEngine;

public class TankieWalkSound : MonoBehaviour
{
    public Tankie tankie;

    public void WalkSound()
    {
        tankie.PlayMoveSound();
    }
}
