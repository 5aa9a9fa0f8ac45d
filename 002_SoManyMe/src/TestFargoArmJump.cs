/*
 * Drives the player through editor inputs in an endless cycle: after cooldownTime it presses jump,
 * callbackTime later callback and stoneTime later stone, then reverses the held direction. Each
 * press runs as its own coroutine, so only the waits set the timing; with the defaults a cycle
 * takes 2.3 seconds.
 */
using UnityEngine;
using System.Collections;

public class TestFargoArmJump : MonoBehaviour
{
    public float cooldownTime = 1.0f;
    public float callbackTime = 1.0f;
    public float stoneTime = 0.3f;

    // ------------------------------------------------------------
    private IEnumerator Start()
    {
        // Skipping two frames lets the other objects' Start methods run before editor inputs
        // begin.
        yield return null;
        yield return null;

        GamePad.BeginEditorInputs();

        var direction = Vector3.right;

        GamePad.editorDirection = direction;

        for (int i = 0; true; ++i)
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

            direction *= -1.0f;
            GamePad.editorDirection = direction;

            yield return null;
		}
    }
}
