/*
 * Stages Duffon's attack passes, which a separate boss camera renders. Scream and ScreamAndDive
 * activate this object and start their sequences. Both sequences place a container just past one
 * screen edge, fly Duffon in and scream, and run one DufflingScheme picked at random. StepScream
 * waits for the scheme and flies back out. StepScreamAndDive lets the scheme run alongside, shows
 * a warning path and dives to exitPoint; during the dive the boss camera follows the world camera,
 * driven by the mAttachWorld flag. StopAllActions resets every piece to its idle, hidden state.
 */
using UnityEngine;
using System.Collections;

public class DuffonScreamScene : MonoBehaviour
{
    public float enterTime = 0.2f;
    public float standbyTime = 0.2f;
    public float exitTime = 0.2f;

    public Transform container;
    public Transform enterPoint;
    public Transform standbyPoint;
    public Transform exitPoint;

	public Duffon duffon;
	public DuffonPath path;
	public DufflingScheme[] schemes;

	public SFXSet sound;
	public SFX duffonScream;
	public SFX duffonWarning;
	public SFX duffonStrike;
	public SFX duffonDash;

    public Camera bossCamera;
    public Transform bossCameraBody;

    /// <summary>
    /// Loop condition of StepAttachWorld. It is set just before that coroutine starts, and cleared
    /// after the dive or in StopAllActions.
    /// </summary>
    bool mAttachWorld;

    // Interface

    public Coroutine Scream(int direction)
    {
        SMMTools.SetActive(gameObject, true);
        return StartCoroutine(StepScream(direction));
    }
    
    public Coroutine ScreamAndDive(int direction)
    {
        SMMTools.SetActive(gameObject, true);
        return StartCoroutine(StepScreamAndDive(direction));
    }

    // Action Sequences

    public IEnumerator StepScream(int direction)
    {
        // orthographicSize is half the view height, so width is half the view width in world
        // units. For example, a 1920x1080 screen with size 5 gives 5 * 1.777 = 8.89, placing the
        // container at x = -8.89, the left edge.
        float widthByHeight = (float)Screen.width / (float)Screen.height;
        float height = bossCamera.orthographicSize;
        float width = height * widthByHeight;

        // Direction 1 enters from the left facing right; any other value mirrors the container
        // with a negative x scale and enters from the right.
        if (direction == 1)
        {
            container.localPosition = new Vector3(-width, 0, 0);
            container.localScale = new Vector3(1, 1, 1);
            duffon.FaceRight();
        }
        else
        {
            container.localPosition = new Vector3(width, 0, 0);
            container.localScale = new Vector3(-1, 1, 1);
            duffon.FaceLeft();
        }

        // Resets the offset that StepAttachWorld may have shifted during an earlier dive.
        bossCameraBody.localPosition = new Vector3(0, 0, -10);
        
        duffon.body.position = enterPoint.position;
        SMMTools.SetActive(duffon.gameObject, true);
        yield return duffon.FlyTo(standbyPoint.position, enterTime);

		sound.Play(duffonScream);
        duffon.clip.CrossFade("attack");
        duffon.clip.CrossFadeQueued("flying");
        duffon.screamParticle.Play(true);

		// Random.Range with ints excludes the upper bound, so the index runs from 0 to Length - 1;
		// schemes must hold at least one entry.
		DufflingScheme scheme = schemes [Random.Range(0, schemes.Length)];
		
        SMMTools.SetActive(scheme.gameObject, true);
        // The scheme is awaited here, so Duffon leaves only after it finishes.
        yield return StartCoroutine(scheme.StepScheme(width));
        yield return duffon.FlyTo(enterPoint.position, enterTime);

		SMMTools.SetActive(scheme.gameObject, false);
        SMMTools.SetActive(gameObject, false);
    }

    public IEnumerator StepScreamAndDive(int direction)
    {
        float widthByHeight = (float)Screen.width / (float)Screen.height;
        float height = bossCamera.orthographicSize;
        float width = height * widthByHeight;

        if (direction == 1)
        {
            container.localPosition = new Vector3(-width, 0, 0);
            container.localScale = new Vector3(1, 1, 1);
            duffon.FaceRight();
        }
        else
        {
            container.localPosition = new Vector3(width, 0, 0);
            container.localScale = new Vector3(-1, 1, 1);
            duffon.FaceLeft();
        }

        bossCameraBody.localPosition = new Vector3(0, 0, -10);
        
        duffon.body.position = enterPoint.position;
        SMMTools.SetActive(duffon.gameObject, true);
        yield return duffon.FlyTo(standbyPoint.position, enterTime);

		sound.Play(duffonScream);
        duffon.clip.CrossFade("attack");
        duffon.clip.CrossFadeQueued("flying");
        duffon.screamParticle.Play(true);

		DufflingScheme scheme = schemes [Random.Range(0, schemes.Length)];
		
        SMMTools.SetActive(scheme.gameObject, true);
        // The scheme runs alongside. The wait equals the sum of its three phase times, so the
        // warning starts once that span is over (e.g. 0.2 + 0.2 + 0.2 = 0.6 s).
        StartCoroutine(scheme.StepScheme(width));
        yield return new WaitForSeconds(scheme.enterTime + scheme.standbyTime + scheme.exitTime);

		sound.Play(duffonWarning);

        // The path is shown for standbyTime and the coroutine waits the same time, so the warning
        // lasts exactly that long before the charge.
        path.ShowPath(standbyTime);
        yield return new WaitForSeconds(standbyTime);

        duffon.chargeParticle.Play(true);
        yield return duffon.RotateTo(exitPoint.position, 0.2f);

		sound.Play(duffonStrike);
		sound.Play(duffonDash);

		// The flag must be true before StepAttachWorld starts, or its loop would end on the first
		// check.
		mAttachWorld = true;
        StartCoroutine(StepAttachWorld());

        World.current.SpawnAgentIfAvailable(Family.FX_DUFFON_IMPACT, duffon.body.position, Quaternion.identity);

        yield return duffon.DiveTo(exitPoint.position, exitTime);

        duffon.chargeParticle.Stop(true);
        duffon.chargeParticle.Clear();

        // Undoes the tilt that RotateTo gave the body for the dive.
        duffon.body.rotation = Quaternion.identity;

        // Clearing the flag ends StepAttachWorld on its next frame.
        mAttachWorld = false;
        path.StopAllActions();
        SMMTools.SetActive(gameObject, false);
		SMMTools.SetActive(scheme.gameObject, false);
    }

    public void StopAllActions()
    {
        // This also ends StepAttachWorld; the flag is cleared below so a later dive starts fresh.
        StopAllCoroutines();
        path.StopAllActions();

        duffon.body.rotation = Quaternion.identity;
        duffon.StopAllActions();
        duffon.SetTintColor(Color.white);
        SMMTools.SetActive(duffon.gameObject, false);

        for (int i = schemes.Length - 1; i >= 0; --i)
        {
            schemes[i].StopAllActions();
        }

        mAttachWorld = false;
        SMMTools.SetActive(gameObject, false);
    }

    IEnumerator StepAttachWorld()
    {
        // The offset is taken once, so the boss camera shifts by how far the world camera has
        // moved since the dive began. For example, a world camera at (3,0,-10) gives offset
        // (-3,0,0); when it reaches (5,0,-10) the boss camera sits at (2,0,-10).
        Vector3 offset = new Vector3(0, 0, -10);
        offset -= World.camera.body.position;

        while (mAttachWorld)
        {
            bossCameraBody.localPosition = World.camera.body.position + offset;
            yield return null;
        }
    }
}
