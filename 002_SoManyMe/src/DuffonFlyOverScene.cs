/*
 * Flies a sprite once across the screen over flyTime seconds, from 2 units past one edge to 2
 * units past the other, then waits delay seconds and deactivates the scene. The scene body is
 * placed at the world camera when the flight starts, and each frame the path is shifted by how far
 * the camera has moved since, so the flight stays fixed to the screen. StopAllActions cuts the
 * flight short and hides the scene.
 */
using UnityEngine;
using System.Collections;

public class DuffonFlyOverScene : MonoBehaviour
{
    public Transform duffon;

    public float flyTime;

    public float delay;

    // ---

    public Transform body;

    public Transform enterPoint;

    public Transform exitPoint;

    // ---

    public Coroutine FlyOver(int direction)
    {
        SMMTools.SetActive(gameObject, true);
        return StartCoroutine(StepFlyOver(direction));
    }

    public IEnumerator StepFlyOver(int direction)
    {
        float widthByHeight = (float)Screen.width / (float)Screen.height;

        body.position = World.camera.body.position;

        float height = World.camera.mainCamera.orthographicSize;
        float width = height * widthByHeight;

        Vector3 enter = enterPoint.localPosition;
        Vector3 exit = exitPoint.localPosition;


        // Direction 0 flies right to left with the sprite flipped; any other value flies left to
        // right.
        if(direction == 0)
        {
            enter.x = width + 2f;
            exit.x = -width -2f;

            duffon.localScale = new Vector3(-1f, 1f, 1f);
        }
        else
        {
            enter.x = -width - 2f;
            exit.x = width + 2f;

            duffon.localScale = new Vector3(1f, 1f, 1f);
        }

        duffon.localPosition = enter;

        float timer = 0f;

        while(true)
        {
            timer += Time.deltaTime;
            {
                // Clamping makes the last frame land exactly on exit, and the break below ends the
                // loop on that frame.
                float progress = Mathf.Clamp01(timer / flyTime);

                // Adds the camera's movement since the start so the sprite keeps its screen
                // position while the camera scrolls.
                duffon.localPosition = Vector3.Lerp(enter, exit, progress) + World.camera.body.position - body.position;

                if(progress >= 1f) break;
            }

            yield return null;
        }

        yield return new WaitForSeconds(delay);

        SMMTools.SetActive(gameObject, false);
    }

    public void StopAllActions()
    {
        StopAllCoroutines();
        SMMTools.SetActive(gameObject, false);
    }
}
