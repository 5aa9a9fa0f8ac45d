/*
 * Presses jump and then stone once, then loops forever: after cooldownTime it holds the direction
 * and jumps, presses callback after callbackTime, logs every fargo's velocity after stoneTime,
 * then presses stone and releases the direction.
 */
using UnityEngine;
using System.Collections;

public class TestFargoFastJump : MonoBehaviour
{
    public float cooldownTime = 1.0f;
    public float callbackTime = 1.0f;
    public float stoneTime = 0.3f;

    // ------------------------------------------------------------
    private IEnumerator Start()
    {
        GamePad.BeginEditorInputs();

        var direction = Vector3.right;

        yield return new WaitForSeconds(1.0f);
        StartCoroutine( GamePad.StepPressButton(GamePad.BUTTON_JUMP) );

        yield return new WaitForSeconds(0.5f);
        StartCoroutine( GamePad.StepPressButton(GamePad.BUTTON_STONE) );

        for (int i = 1; true; ++i)
        {
        	// i starts at 1, so cycles 1 to 3 go right, the flip before cycle 4 makes cycles 4 to
        	// 7 go left, and cycle 8 flips back.
        	if (i % 4 == 0)
        	{
        		// change direction

            	direction *= -1.0f;
        	}

        	yield return new WaitForSeconds(cooldownTime);

            GamePad.editorDirection = direction;
            StartCoroutine( GamePad.StepPressButton(GamePad.BUTTON_JUMP) );
            yield return new WaitForSeconds(callbackTime);
            StartCoroutine( GamePad.StepPressButton(GamePad.BUTTON_CALLBACK) );
            yield return new WaitForSeconds(stoneTime);

            // Logged just before the stone press, once the callback has had stoneTime to act.
            for (int j = 0; j < World.current.mFargos.Count; ++j)
            {
                Debug.Log("fargo[" + j + "].velocity = " + World.current.mFargos[j].velocity);
            }

            StartCoroutine( GamePad.StepPressButton(GamePad.BUTTON_STONE) );
            GamePad.editorDirection = Vector3.zero;
		}
    }
}
