/*
 * Plays one input sequence: hold right, jump after one second, then after jumpTime release the
 * direction and press stone, then after stoneTime jump again; with the defaults the presses land
 * at 1, 2 and 3 seconds.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Test fargo corner slip.
/// </summary>
public class TestFargoCornerSlip : MonoBehaviour
{
    public float jumpTime = 1.0f;
    public float stoneTime = 1.0f;

    // ------------------------------------------------------------
    private IEnumerator Start()
    {
        yield return null;
        yield return null;

        // Needs at least two fargos in the world, since index 1 is read.
        World.current.mFargos[1].motor.debug = true;

        GamePad.BeginEditorInputs();

        GamePad.editorDirection = Vector3.right;

        yield return new WaitForSeconds(1.0f);
        StartCoroutine( GamePad.StepPressButton(GamePad.BUTTON_JUMP) );

        yield return new WaitForSeconds(jumpTime);
        GamePad.editorDirection = Vector3.zero;
        StartCoroutine( GamePad.StepPressButton(GamePad.BUTTON_STONE) );

        yield return new WaitForSeconds(stoneTime);
        StartCoroutine( GamePad.StepPressButton(GamePad.BUTTON_JUMP) );
    }
}
