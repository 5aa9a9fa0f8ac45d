/*
 * Loops forever: after cooldownTime it presses callback, then holds a direction and jumps,
 * releases the direction after firstWaitTime and presses stone after secondWaitTime.
 */
using UnityEngine;
using System.Collections;

public class TestFargoJump : MonoBehaviour
{
    public float cooldownTime = 1.0f;
    public float firstWaitTime = 0.3f;
    public float secondWaitTime = 0.3f;

    // ------------------------------------------------------------
    private IEnumerator Start()
    {
        GamePad.BeginEditorInputs();

        var direction = Vector3.right;

        for (int i = 1; true; ++i)
        {
        	// Cycles 1 to 7 go right, cycles 8 to 15 go left, and cycle 16 goes right again.
        	if (i % 8 == 0)
        	{
        		// change direction

            	direction *= -1.0f;
        	}

        	yield return new WaitForSeconds(cooldownTime);

            // The jump press starts only once the callback press coroutine has finished.
            yield return StartCoroutine( GamePad.StepPressButton(GamePad.BUTTON_CALLBACK) );
            GamePad.editorDirection = direction;
            StartCoroutine( GamePad.StepPressButton(GamePad.BUTTON_JUMP) );
            yield return new WaitForSeconds(firstWaitTime);
            GamePad.editorDirection = Vector3.zero;
            yield return new WaitForSeconds(secondWaitTime);
            StartCoroutine( GamePad.StepPressButton(GamePad.BUTTON_STONE) );
		}
    }
}
