/*
 * Plays a one-shot dive attack by the bird across the boss camera's view. Dive activates the
 * object and runs StepDive, which parks a container just past one screen edge, flies the bird to a
 * standby point, shows its path as a warning, turns it toward the exit point and dives it out,
 * then deactivates the scene. During the dive, StepAttachWorld shifts the boss camera by however
 * far the world camera moves, for as long as the shared mAttachWorld flag stays true.
 * StopAllActions aborts the sequence at any point and resets the bird and the scene.
 */
using UnityEngine;
using System.Collections;

public class DuffonDiveScene : MonoBehaviour
{
    public Transform container;

    public Transform enterPoint;

    public Transform standbyPoint;

    public Transform exitPoint;

    public Duffon duffon;

    public DuffonPath path;

    public float enterTime = 0.2f;

    public float standbyTime = 0.2f;

    public float exitTime = 0.2f;

    public SFX duffonWarning, duffonStrike, duffonDash;

    public SFXSet sound;

    private bool mAttachWorld;

    public Camera bossCamera;

    public Transform bossCameraBody;

    // ---

    public Coroutine Dive(int direction)
    {
        SMMTools.SetActive(gameObject, true);
        return StartCoroutine(StepDive(direction));
    }

    public IEnumerator StepDive(int direction)
    {
        // Half the visible width in world units, since orthographicSize is half the view height:
        // at 1920x1080 with size 5, width is 5 * 1.78 ≈ 8.89.
        float widthByHeight = (float)Screen.width / (float)Screen.height;
        float height = bossCamera.orthographicSize;
        float width = height * widthByHeight;

        // Direction 1 starts at the left edge facing right; any other value mirrors the container
        // with x scale -1, so the same child points play out right to left.
        if (direction == 1)
        {
            container.localPosition = new Vector3(-width, 0f, 0f);
            container.localScale = new Vector3(1f, 1f, 1f);
            duffon.FaceRight();
        }
        else
        {
            container.localPosition = new Vector3(width, 0f, 0f);
            container.localScale = new Vector3(-1f, 1f, 1f);
            duffon.FaceLeft();
        }

        // Clears any offset StepAttachWorld left from a previous dive before this one starts.
        bossCameraBody.localPosition = new Vector3(0f, 0f, -10f);

        duffon.body.position = enterPoint.position;
        SMMTools.SetActive(duffon.gameObject, true);

        // Fly to standby point.
        yield return duffon.FlyTo(standbyPoint.position, enterTime);

        // Warning.
        sound.Play(duffonWarning);

        path.ShowPath(standbyTime);
        yield return new WaitForSeconds(standbyTime);

        // Looking at the target.
        duffon.chargeParticle.Play(true);
        yield return duffon.RotateTo(exitPoint.position, 0.2f);

        // DIVE!
        sound.Play(duffonStrike);
        sound.Play(duffonDash);

        // The flag must be true before StepAttachWorld starts, or its loop would end at once.
        mAttachWorld = true;
        StartCoroutine(StepAttachWorld());

        World.current.SpawnAgentIfAvailable(Family.FX_DUFFON_IMPACT, duffon.body.position, Quaternion.identity);

        yield return duffon.DiveTo(exitPoint.position, exitTime);

        duffon.chargeParticle.Stop(true);
        duffon.chargeParticle.Clear();
        duffon.body.rotation = Quaternion.identity;

        // StepAttachWorld exits on its next frame; the boss camera keeps the last offset until the
        // next dive resets it.
        mAttachWorld = false;
        path.StopAllActions();

        sound.RemoveAllSources(2f);

        SMMTools.SetActive(gameObject, false);
    }

    IEnumerator StepAttachWorld()
    {
        // The offset stores the world camera's position at dive start, so the boss camera moves
        // only by the distance travelled since then, plus z -10: world camera at x 3 at the start
        // and x 5 now gives local x 2.
        Vector3 offset = new Vector3(0f, 0f, -10f);
        offset -= World.camera.body.position;

        while(mAttachWorld)
        {
            bossCameraBody.localPosition = World.camera.body.position + offset;

            yield return null;
        }
    }

    public void StopAllActions()
    {
        // Stops both StepDive and StepAttachWorld, so the flag and bird state below must be reset
        // by hand.
        StopAllCoroutines();
        path.StopAllActions();

        duffon.body.rotation = Quaternion.identity;
        duffon.StopAllActions();
        duffon.SetTintColor(Color.white);
        SMMTools.SetActive(duffon.gameObject, false);

        mAttachWorld = false;
        SMMTools.SetActive(gameObject, false);
    }
}
