/*
 * Shows a marker that hovers over the current player body, or over fargo's center when that
 * exists, and then hides itself again. Show captures the player body as the follow target and
 * starts StepShow. StepShow grows the plane, waits up to two seconds or until Hide sets a flag,
 * then shrinks the plane and deactivates the object. Update moves body toward the target each
 * frame, adding a smoothed vertical offset. StepScaleTo calls share mScaleId, so a newer scale
 * animation ends any older one.
 */
using UnityEngine;
using System.Collections;

public class PlumbBob : MonoBehaviour {
    public Transform body;
    public Transform plane;

    private float mTimer = 0.0f;
    private Vector3 mOffset = Vector3.zero;
    private Transform mTarget;

    public PixelScale pixelScale;

    private int mScaleId = 0;
    private bool mIsShowing = false;
    private bool mNeedHide = false;

    public void Show() {

        pixelScale.ReloadPixelScale();

        mNeedHide = false;
        mTimer = 0.0f;
        mOffset = Vector3.zero;
        if (World.current.player != null) {
            mTarget = World.current.player.body;
        } else {
            mTarget = null;
        }

        // When the marker isn't already showing, mTimer starts at 2, so Update's progress clamps
        // to 1 and the marker snaps onto the target instead of gliding from an old spot; when it
        // is showing, mTimer 0 makes it glide over 0.5 s.
        if (!mIsShowing) {
            mTimer = 2.0f;
            if (World.current.fargo != null) {
                body.position = World.current.fargo.center.position;
            } else if (World.current.player != null) {
                body.position = World.current.player.body.position;
            }
        }

        StopAllCoroutines();
        SMMTools.SetActive(gameObject, true);
        StartCoroutine(StepShow());
    }

    private IEnumerator StepScaleTo(float scale, float sec) {
        // Each call takes a new id, and an older loop exits once its captured pk differs, so
        // overlapping grow and shrink animations never fight over plane.
        mScaleId = (mScaleId + 1) % 1024;
        int pk = mScaleId;
        float timer = 0.0f;
        float start = plane.localScale.x;
        while (true) {
            if (pk != mScaleId) {
                yield break;
            }
            timer += Time.deltaTime;
            float progress = Mathf.Clamp01(timer / sec);
            float n = Mathf.Lerp(start, scale, progress);
            plane.localScale = new Vector3(n, n, 1.0f);
            if (progress >= 1.0f) {
                break;
            }
            yield return null;
        }
    }

    private IEnumerator StepShow() {

        mIsShowing = true;

        // Launch scalar animation independently
        StartCoroutine(StepScaleTo(1.0f, 0.3f));

        float timer = 0.0f;

        while (true) {
            timer += Time.deltaTime;
            if (mNeedHide) {
                break;
            } else if (timer > 2.0f) {
                break;
            }
            yield return null;
        }
        mNeedHide = false;
        mIsShowing = false;

        // Wait for explicit conclusion of the animation
        yield return (StartCoroutine(StepScaleTo(0.0f, 0.3f)));

        SMMTools.SetActive(gameObject, false);
    }

    public void Hide() {
        mNeedHide = true;
    }

    void Update() {
        if (World.current.player == null) {
            return;
        }

        // Only the body captured in Show is followed; if the player has changed since then, the
        // marker stays where it is.
        if (World.current.player.body != mTarget) {
            return;
        }

        Vector3 offset;
        Vector3 target;

        if (World.current.fargo != null) {
            target = World.current.fargo.center.position;
            offset = Vector3.up / 2.0f;
        } else {
            target = World.current.player.body.position;
            if (World.current.player.family == Family.BOMBER) {
                offset = Vector3.up * 4.0f;
            } else {
                offset = Vector3.up * 2.5f;
            }
        }

        float delta = Time.deltaTime;

        if (World.current.IsShowingActionButton()) {
            offset += Vector3.up;
        }

        Vector3 shortTarget = new Vector3(0.0f, 100.0f, 0.0f);
        mTimer += Time.deltaTime;
        mOffset = Vector3.Lerp(mOffset, offset, 10.0f * delta);

        float progress = Mathf.Clamp01(mTimer / 0.5f);
        // Moves the anchor point (body minus offset) toward target and then adds the offset back.
        // Progress grows with mTimer: at 0.25 s each frame moves halfway, and from 0.5 s on the
        // anchor sits exactly on target.
        body.position = Vector3.Lerp(body.position - mOffset, target, progress) + mOffset;
    }
}
