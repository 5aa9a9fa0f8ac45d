/*
 * Moves the bird during the final battle in camera-relative coordinates: duffonPoint holds its
 * offset from the world camera, and Update applies it every frame. StepFlyAround picks a waypoint
 * above the camera, chooses a random x inside that waypoint's span, and slides duffonPoint
 * horizontally toward it at flySpeed, pausing half a second first when the bird has to turn
 * around. StopAllActions halts the scheme and the bird and hides both.
 */
using UnityEngine;
using System.Collections;

public class DuffonFinalBattleScene : MonoBehaviour
{
    public Duffon duffon;

    public DuffonFinalBattlePoint[] waypoints;

    public DufflingScheme scheme;

    public float flySpeed = 8f;

    public Vector3 duffonPoint;

    // ---

    public IEnumerator StepFlyAround()
    {
        duffon.clip.CrossFade("flying");

        int waypointIndex = 0;

        float current = duffonPoint.x;
        float offsetY = duffonPoint.y;
        // The target height is the bird's current world height plus 3 units.
        float targetY = World.camera.body.position.y + offsetY + 3f;

        // Find a nearest waypoint to the camera.
        while(waypoints[waypointIndex].body.position.y < targetY)
        {
            waypointIndex++;
        }

        DuffonFinalBattlePoint waypoint = waypoints[waypointIndex];

        float left = waypoint.body.position.x - waypoint.width;
        float right = waypoint.body.position.x + waypoint.width;
        // Converted to camera-relative x so it can be compared with current: a span of 10 to 14
        // with the camera at x 8 gives a target between 2 and 6.
        float target = Random.Range(left, right) - World.camera.body.position.x;

        // If current already equals target, neither branch runs and the coroutine ends with no
        // movement.
        if(current > target)
        {
            if(duffon.cockpit.face != Agent.FACE_LEFT)
            {
                // The half-second pause happens only when the bird must change facing.
                yield return new WaitForSeconds(.5f);
            }

            duffon.cockpit.direction = Vector3.left;
            duffon.cockpit.face = Agent.FACE_LEFT;

            while(current > target)
            {
                float dt = Time.deltaTime;
                // The last step can pass the target by up to one frame's movement, because the
                // loop only stops after crossing it.
                current = current - flySpeed * dt;
                duffonPoint = new Vector3(current, offsetY);
                yield return null;

                // Checked after each frame's yield, so the sweep ends early once the player
                // reaches height 270, even if the target has not been reached.
                if(World.current.player != null)
                {
                    if(World.current.player.body.position.y >= 270f)
                    {
                        break;
                    }
                }
            }
        }
        else if(current < target)
        {
            if(duffon.cockpit.face != Agent.FACE_RIGHT)
            {
                yield return new WaitForSeconds(.5f);
            }

            duffon.cockpit.direction = Vector3.right;
            duffon.cockpit.face = Agent.FACE_RIGHT;

            while(current < target)
            {
                float dt = Time.deltaTime;
                current = current + flySpeed * dt;
                duffonPoint = new Vector3(current, offsetY);
                yield return null;

                if(World.current.player != null)
                {
                    if(World.current.player.body.position.y >= 270f)
                    {
                        break;
                    }
                }
            }
        }
    }

    void Update()
    {
        duffon.body.position = World.camera.body.position + duffonPoint;
    }

    public void StopAllActions()
    {
        scheme.StopAllActions();
        duffon.StopAllActions();
        duffon.SetTintColor(Color.white);
        SMMTools.SetActive(duffon.gameObject, false);
        SMMTools.SetActive(gameObject, false);
    }

    void OnDrawGizmos()
    {
        // Links the waypoints in array order and skips null entries, so their neighbours are
        // joined directly.
        if(waypoints != null && waypoints.Length > 0)
        {
            Gizmos.color = Color.red;
            DuffonFinalBattlePoint prev = null;

            for(int i=0; i<waypoints.Length; i++)
            {
                DuffonFinalBattlePoint current = waypoints[i];

                if(current == null) continue;

                if(prev != null)
                {
                    Gizmos.DrawLine(prev.transform.position, current.transform.position);
                }

                prev = current;
            }
        }
    }
}
