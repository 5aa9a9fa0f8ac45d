/*
 * Repeats a jump, callback and stone input cycle forever with the same waits as the other jump
 * tests, but keeps one direction for nine cycles before reversing it.
 */
using UnityEngine;
using System.Collections;

public class TestFargoQueue : MonoBehaviour
{
    public float cooldownTime = 1.0f;
    public float callbackTime = 1.0f;
    public float stoneTime = 0.3f;

    // ------------------------------------------------------------
    private IEnumerator Start()
    {
        yield return null;
        yield return null;

        GamePad.BeginEditorInputs();

        var direction = Vector3.right;

        GamePad.editorDirection = direction;

        int i = 0;
        while (true)
        {
            yield return new WaitForSeconds(cooldownTime);

			Debug.Log("--- jump! ---");
            StartCoroutine( GamePad.StepPressButton(GamePad.BUTTON_JUMP) );
            yield return new WaitForSeconds(callbackTime);
			Debug.Log("callback!");
            StartCoroutine( GamePad.StepPressButton(GamePad.BUTTON_CALLBACK) );
            yield return new WaitForSeconds(stoneTime);
			Debug.Log("stone!");
            StartCoroutine( GamePad.StepPressButton(GamePad.BUTTON_STONE) );

            // i counts 1 to 8 with no flip; on the ninth cycle it passes 8, resets to 0 and flips
            // the direction, which then applies from the next jump.
            ++i;
			if (i > 8)
			{
                i = 0;
            	direction *= -1.0f;
			}

            GamePad.editorDirection = direction;

            yield return null;
		}
    }
}
