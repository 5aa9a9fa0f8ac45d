/*
 * Walks right through editor inputs for one second, releases the direction, and after stopTime
 * presses stone once; the two skipped frames let other Start methods run first.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Test fargo side stone.
/// </summary>
public class TestFargoSideStone : MonoBehaviour
{
    public float stopTime = 0.2f;

    // ------------------------------------------------------------
    private IEnumerator Start()
    {
        yield return null;
        yield return null;

        GamePad.BeginEditorInputs();

        var direction = Vector3.right;

        GamePad.editorDirection = direction;

        // right
        yield return new WaitForSeconds(1.0f);
        GamePad.editorDirection = Vector3.zero;
        yield return new WaitForSeconds(stopTime);
        StartCoroutine( GamePad.StepPressButton(GamePad.BUTTON_STONE) );
    }
}
