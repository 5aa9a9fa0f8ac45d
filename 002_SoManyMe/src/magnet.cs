/*
 * Detects when the fargo comes near the body and works out where on the magnet it should attach.
 * Each frame, Update compares the fargo's center with the body and calls fargo.OnMagnetize once on
 * entering range; a wider exit threshold stops it from toggling at the edge. GetSnapPoint returns
 * an offset of length radius from the body: toward the center for a rounded magnet, or to a face
 * or corner for a square one. The masked overload moves that point to a free side when a raycast
 * finds the chosen side blocked.
 */
using UnityEngine;

public class Magnet : MonoBehaviour {
    const byte STATE_IDLE = 0;
    const byte STATE_MAGNETIZED = 1;

    public bool debug;

    public bool rounded;

    public float radius = 0.5f;

    public float range = 2f;

    /// <summary>
    /// Squared range, refreshed by OnValidate when range changes in the editor, so Update can
    /// compare squared distances without a square root.
    /// </summary>
    public float cachedSquaredRange;

    public Transform body;

    public Collider bodyCollider;

    byte mState;

    public void Update() {
        Fargo fargo = World.current.fargo;

        if (fargo == null) {
            mState = STATE_IDLE;
            return;
        }

        Vector3 fromLastPosition = body.position;
        Vector3 currentPosition = fargo.center.position;

        Vector3 deltaPosition = currentPosition - fromLastPosition;
        float squaredDistance = deltaPosition.sqrMagnitude;

        if (mState == STATE_IDLE) {
            // Example with range 2: the fargo is magnetized below squared distance 4 (distance 2)
            // and released only above 5, a distance of about 2.24.
            if (squaredDistance < cachedSquaredRange) {
                fargo.OnMagnetize(this);
                mState = STATE_MAGNETIZED;
            }
        }
        else if (mState == STATE_MAGNETIZED) {
            if (squaredDistance > cachedSquaredRange + 1) {
                mState = STATE_IDLE;
            }
        }
    }

    void OnValidate() {
        cachedSquaredRange = range * range;
    }

    public void ResetMagnet() {
        mState = STATE_IDLE;
    }

    public float GetGroundLevel() {
        // Top of the magnet: the body's height plus radius.
        return body.position.y + radius;
    }

    bool CheckHit(Vector3 direction, float length, LayerMask collisionMask) {
        if (debug) {
            Debug.DrawLine(body.position, body.position + direction * length, Color.red, 5f);
        }
        return Physics.Raycast(body.position, direction, length, collisionMask);
    }

    public Vector3 GetSnapPoint(Vector3 center, LayerMask collisionMask) {
        Vector3 snapPoint = GetSnapPoint(center);
        if (rounded) {
            return snapPoint;
        }
        
        // The magnet's own collider is switched off during the raycasts so they do not hit it,
        // then restored to its earlier state.
        bool colliderState = bodyCollider.enabled;
        bodyCollider.enabled = false;
        Vector3 deltaPosition = center - body.position;

        // If the way to the snap point is blocked, tries the side facing center, then up, down,
        // right and left; if every side is blocked, the first point is kept.
        if (CheckHit(snapPoint.normalized, snapPoint.magnitude + 1f, collisionMask)) {
            if (deltaPosition.magnitude > 0f && !CheckHit(deltaPosition.normalized, radius + 1f, collisionMask)) {
                snapPoint = deltaPosition.normalized * radius;
            }
            else if (!CheckHit(Vector3.up, radius + 1f, collisionMask)) {
                snapPoint = new Vector3(0, radius);
            }
            else if (!CheckHit(Vector3.down, radius + 1f, collisionMask)) {
                snapPoint = new Vector3(0, -radius);
            }
            else if (!CheckHit(Vector3.right, radius + 1f, collisionMask)) {
                snapPoint = new Vector3(radius, 0);
            }
            else if (!CheckHit(-Vector3.right, radius + 1f, collisionMask)) {
                snapPoint = new Vector3(-radius, 0);
            }
        }

        bodyCollider.enabled = colliderState;
        return snapPoint;
    }

    public Vector3 GetSnapPoint(Vector3 center) {
        Vector3 position = body.position;

        if (rounded) {            
            Vector3 deltaPosition = center - position;
            if (deltaPosition.magnitude > 0f) {
                return deltaPosition.normalized * radius;
            }
            return Vector3.up * radius;
        }

        float x = 0f;
        float y = 0f;
        float deltaX = center.x - position.x;
        float deltaY = center.y - position.y;

        // When the center is inside the square, it snaps to the top unless the center is more than
        // 0.1 below the body, in which case it snaps to the bottom.
        if (-radius < deltaX && deltaX < radius && -radius < deltaY && deltaY < radius) {
            if (deltaY < -0.1f) {
                y = -1;
            }
            else {
                y = 1;
            }
        }
        else {
            if (deltaX < -radius) { x = -1; }
            else if (deltaX > radius) { x = 1; }

            if (deltaY < -radius) { y = -1; }
            else if (deltaY > radius) { y = 1; deltaX /= 2f; }

            x = 0f;
            if (deltaX < -radius) { x = -1; }
            else if (deltaX > radius) { x = 1; }

            if (x == 0f && y == 0f) {
                return new Vector3(0, radius);
            }
            else if (x == 0f) {
                return new Vector3(0, y * radius);
            }
            else if (y == 0f) {
                return new Vector3(x * radius, 0);
            }
        }

        // When both axes are set, the corner direction is scaled to radius: (1, 1) becomes about
        // (0.35, 0.35) for radius 0.5.
        return new Vector3(x, y).normalized * radius;
    }

    public void OnDrawGizmos() {
        Color gizmosColor = Color.yellow;

        gizmosColor.a = mState == STATE_MAGNETIZED ? 1 : 0.5f;
        Gizmos.color = gizmosColor;
        Gizmos.DrawWireSphere(transform.position, range);

        gizmosColor.a = collider.enabled ? 1 : 0.5f;        
        Gizmos.color = gizmosColor;
        Gizmos.DrawWireSphere(transform.position, radius);
    }
}
