/*
 * Flies a butterfly ahead of the player along a Pathway. TrackPath starts an endless coroutine
 * that picks a target from the path's points, steers velocity towards it and sets the cockpit
 * facing, and it returns the Coroutine to the caller. Update turns that facing into a sprite flip
 * through the body's x scale.
 */
using UnityEngine;
using System.Collections;

public class TrackerButterfly : Agent
{
    public override int family
    {
        get
        {
            return Family.TRACKER_BUTTERFLY;
        }
    }

    public Pathway path;
    public float flySpeed = 3f;
    public float springness = 0.1f;
    public Vector3 velocity;
    float mFlipTimer = 0f;

    void Update()
    {
        int faceTo = cockpit.face == Agent.FACE_LEFT ? -1 : 1;
        if (body.localScale.x != faceTo)
        {
            // Left of x = 20 the flip is immediate. Further right, a mismatch must last more than
            // one second before the sprite turns, so brief direction changes do not flip it.
            if(body.position.x <20f)
            {
                body.localScale = new Vector3(faceTo, 1f, 1f);
            }
            else
            {
                mFlipTimer += Time.deltaTime;
                if (mFlipTimer > 1f)
                {
                    mFlipTimer = 0f;  
                    body.localScale = new Vector3(faceTo, 1f, 1f);
                }
            }
        }
        else
        {
            mFlipTimer = 0f;
        }
    }

    public Coroutine TrackPath()
    {
        return StartCoroutine(StepTrackPath());
    }

    IEnumerator StepTrackPath()
    {
        Vector3 target = body.position;
        int totalPoits = path.points.Length;

        while (true)
        {
            Agent player = World.current.player;
            if (player != null)
            {
                float x = player.body.position.x + 3f;
                // The target is the first path point, in array order, whose x lies past the
                // player's x plus 3 (plus 10 once the player is beyond x = 115). With no match, or
                // no player, the previous target is kept.
                if (player.body.position.x > 115f)
                {
                    x = player.body.position.x + 10f;
                }
                for (int i = 0; i < totalPoits; ++i)
                {
                    Vector3 p = path.points[i].position;
                    if (p.x > x)
                    {
                        target = p;
                        break;
                    }
                }
            }

            float dt = Time.deltaTime;
            Vector3 diff = target - body.position;
            float sqrLength = diff.sqrMagnitude;
            // Within 1 unit of the target (squared length under 1), the target is lifted 2 units,
            // so the butterfly keeps moving rather than settling on the point.
            if (sqrLength < 1f)
            {
                target += 2f * Vector3.up;
                diff = target - body.position;
                sqrLength = diff.sqrMagnitude;
            }
            if (sqrLength > 0f)
            {
                // Velocity eases towards flySpeed along the target direction by springness * dt;
                // with 0.1 at 60 fps that is about 0.17% of the difference per frame.
                velocity = Vector3.Lerp(velocity, diff.normalized * flySpeed, springness * dt);
            }
            else
            {
                velocity = Vector3.Lerp(velocity, Vector3.zero, springness * dt);
            }

            // Facing changes only when the horizontal gap exceeds 0.1, which avoids flips while
            // the butterfly is directly above or below the target.
            if (Mathf.Abs(diff.x) > 0.1f)
            {
                cockpit.UpdateDirection(diff.x);
            }

            body.position += velocity * dt;

            yield return null;
        }
    }
}
