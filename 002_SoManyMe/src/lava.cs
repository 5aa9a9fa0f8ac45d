/*
 * Runs a lava stream that grows from its body upward, downward, or as a capped fountain, and hurts
 * agents inside the grown band. Emit starts the StepEmit coroutine, which records mEmitTime or
 * mStopTime and moves mState between idle, playing and stopping. OnHitCharacter and OnDrawGizmos
 * rebuild the band's extent from those two times on every call. Starting also schedules each
 * destroyObjects and explodeObjects entry to go when the front would reach its height, and
 * OnResetLevel returns to idle and reactivates destroyObjects.
 */
using System.Collections;
using UnityEngine;

public class Lava : MonoBehaviour, IResettable {
    public enum LavaMode {
        Up,
        Down,
        Fountain,
    }

    const int STATE_IDLE = 0;
    const int STATE_PLAYING = 1;
    const int STATE_STOPPING = 2;

    public float speed = 36f;
    public float endSpeed = 36f;

    public Transform body;
    public Collider collider;
    public ParticleSystem effect;

    public GameObject[] destroyObjects;
    public DestroyableGroup[] explodeObjects;

    public LavaMode mode;

    int mState;
    /// <summary>
    /// -10 marks a time as unset; the band code only uses times above zero.
    /// </summary>
    float mEmitTime = -10f;
    float mStopTime = -10f;
    Agent mLastAgent;
    Collider mLastCollider;
    /// <summary>
    /// Time until which repeat hits from mLastCollider are ignored.
    /// </summary>
    float mTimeout = -10f;

    /// <summary>
    /// Changes every object at once, without the height-based delays StepEmit uses.
    /// </summary>
    public void DestroyAllObjectsImmediately() {
        for (int i = destroyObjects.Length - 1; i >= 0; i--) {
            SMMTools.SetActive(destroyObjects[i], false);
        }
        for (int i = explodeObjects.Length - 1; i >= 0; i--) {
            explodeObjects[i].SetChildrenActive(false);
        }
    }

    IEnumerator StepDestroyObject(GameObject obj) {
        Vector3 point = obj.transform.position;
        // The delay is vertical distance divided by speed: an object 72 units from the body, with
        // speed 36, goes after 2 seconds.
        float delay = Mathf.Abs(point.y - body.position.y) / speed;
        yield return new WaitForSeconds(delay);

        SMMTools.SetActive(obj, false);
    }

    IEnumerator StepExplodeObject(DestroyableGroup obj) {
        Vector3 point = obj.transform.position;
        float delay = Mathf.Abs(point.y - body.position.y) / speed;
        yield return new WaitForSeconds(delay);

        obj.Explode();
    }

    IEnumerator StepEmit(bool value) {
        if (value) {
            // Starting again while already playing changes nothing, so the emit time and the
            // scheduled objects are not reset.
            if (mState != STATE_PLAYING) {
                mEmitTime = Time.time;
                mStopTime = -10f;

                mState = STATE_PLAYING;

                collider.enabled = true;
                effect.Play(true);

                for (int i = destroyObjects.Length - 1; i >= 0; i--) {
                    StartCoroutine(StepDestroyObject(destroyObjects[i]));
                }
                
                for (int i = explodeObjects.Length - 1; i >= 0; i--) {
                    StartCoroutine(StepExplodeObject(explodeObjects[i]));
                }
            }
        }
        else {
            if (mState == STATE_PLAYING) {
                mState = STATE_STOPPING;
                mStopTime = Time.time;
                effect.Stop(true);
            }
            if (mState == STATE_STOPPING) {
                // Waits for the rest of the body's height to drain at speed, minus the time
                // already spent stopping. For example, height 72, speed 36 and a stop 0.5 s ago
                // give a 1.5 s wait.
                yield return new WaitForSeconds(body.localScale.y / speed - (Time.time - mStopTime));
                collider.enabled = false;
                mState = STATE_IDLE;
            }
        }
    }

    public bool IsPlaying() {
        return mState == STATE_PLAYING;
    }

    public Coroutine Emit(bool value) {
        // Cancels every coroutine on this component, including pending object removals and an
        // earlier stop wait, before the new step starts.
        StopAllCoroutines();
        return StartCoroutine(StepEmit(value));
    }

    void OnTriggerEnter(Collider sender) {
        OnHitCharacter(sender);
    }

    void OnTriggerStay(Collider sender) {
        OnHitCharacter(sender);
    }

    void OnHitCharacter(Collider collider) {
        // Allows at most one hit per 0.3 seconds from the same collider; the timeout is set below
        // when a hit lands.
        if (mTimeout >= Time.time && mLastCollider == collider) return;
        if (mLastCollider != collider) {
            mLastCollider = collider;
            mLastAgent = mLastCollider.gameObject.GetComponent<Agent>();
        }
        if (mLastAgent == null) return;

        float time = Time.time;
        float top = 0f;
        float bottom = 0f;
        // Height of the agent above the body; Down mode negates it so depth below the body counts
        // as positive.
        float deviation = mLastAgent.body.position.y - body.position.y;

        if (mode == LavaMode.Up) {
            if (mEmitTime > 0f) {
                // Distance of the front from the body: speed 36, 0.5 s after emitting, gives 18.
                top = speed * (time - mEmitTime);
            }
            if (mStopTime > 0f) {
                // Once stopped, the rear edge follows at endSpeed, so the band shrinks from the
                // body side.
                bottom = endSpeed * (time - mStopTime);
            }
            if (top < 0f) top = 0;
            if (bottom < 0f) bottom = 0;
        }
        else if (mode == LavaMode.Down) {
            deviation = -deviation;
            if (mEmitTime > 0f) {
                top = speed * (time - mEmitTime);
            }
            if (mStopTime > 0f) {
                bottom = endSpeed * (time - mStopTime);
            }
            if (top < 0f) top = 0;
            if (bottom < 0f) bottom = 0;
        }
        else if (mode == LavaMode.Fountain) {
            if (mEmitTime > 0f) {
                top = speed * (time - mEmitTime);
            }
            // A fountain never reaches past the body's height. After stopping, its top falls back
            // toward the body while its base stays at zero.
            if (top > body.localScale.y) {
                top = body.localScale.y;
            }
            if (mStopTime > 0f) {
                top -= endSpeed * (time - mStopTime);
            }
            bottom = 0f;
        }        

        // Example in Up mode: with top 18 and bottom 0, an agent 10 above the body is inside the
        // band and gets OnHitLava.
        if (bottom <= deviation && deviation <= top) {
            mTimeout = time + 0.3f;
            mLastAgent.OnHitLava(body);
        }
    }
    
    #region IResettable implementations

    public void OnResetLevel() {
        mState = STATE_IDLE;
        // Clearing both times leaves the band empty until the next Emit.
        mEmitTime =  -10f;
        mStopTime = -10f;

        collider.enabled = false;
        StopAllCoroutines();
        effect.Stop(true);
        effect.Clear();

        for (int i = destroyObjects.Length - 1; i >= 0; i--) {
			SMMTools.SetActive (destroyObjects [i], true);
		}
    }

    #endregion

    void OnDrawGizmos() {
        if (destroyObjects == null) return;

        for (int i = destroyObjects.Length - 1; i >= 0; i--) {
            if (destroyObjects[i] == null) continue;
            Gizmos.DrawIcon(destroyObjects[i].transform.position, "radiation");
        }

        // Draws the same band that OnHitCharacter tests, brighter while the collider is enabled.
        if (collider != null && mState != STATE_IDLE) {
            float time = Time.time;
            float top = 0f;
            float bottom = 0f;

            Gizmos.color = new Color(1, 0, 0, collider.enabled ? 0.5f : 0.1f);

            if (mode == LavaMode.Up) {
                if (mEmitTime > 0f) {
                    top = speed * (time - mEmitTime);
                }
                if (mStopTime > 0f) {
                    bottom = endSpeed * (time - mStopTime);
                }
                if (top < 0f) top = 0;
                if (bottom < 0f) bottom = 0;
                float center = (top + bottom) / 2f;
                Gizmos.DrawCube(transform.position + Vector3.up * center, new Vector3(transform.localScale.x, top - bottom, 1f));
            }
            else if (mode == LavaMode.Down) {
                if (mEmitTime > 0f) {
                    top = speed * (time - mEmitTime);
                }
                if (mStopTime > 0f) {
                    bottom = endSpeed * (time - mStopTime);
                }
                if (top < 0f) top = 0;
                if (bottom < 0f) bottom = 0;
                float center = (top + bottom) / 2f;
                Gizmos.DrawCube(transform.position - Vector3.up * center, new Vector3(transform.localScale.x, top - bottom, 1f));
            }
            else if (mode == LavaMode.Fountain) {
                if (mEmitTime > 0f) {
                    top = speed * (time - mEmitTime);
                }
                if (top > body.localScale.y) {
                    top = body.localScale.y;
                }
                if (mStopTime > 0f) {
                    top -= endSpeed * (time - mStopTime);
                }
                bottom = 0f;
                float center = (top + bottom) / 2f;
                Gizmos.DrawCube(transform.position + Vector3.up * center, new Vector3(transform.localScale.x, top - bottom, 1f));
            }
        }
    }
}
