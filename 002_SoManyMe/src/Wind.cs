/*
 * A wind zone that pushes agents. While it emits, the trigger collider is enabled, and any
 * collider that enters or stays in it gets OnWind with the body's right axis and speed, if it has
 * an Agent. StartEmit and StopEmit are guarded by a flag, so repeated calls do nothing, and they
 * switch particles, sound and collider together. In the editor, gizmos draw a grid of arrowheads
 * over the body's scale, solid when emitting (or set to emit on start) and faint otherwise.
 */
using UnityEngine;

public class Wind : MonoBehaviour {
    
    public Collider boxCollider;

    public WindParticleController particle;
    public WindSound windSound;

    public Transform body;

    [HideInInspector]
    internal Vector3 direction;

    public bool emitOnStart;

    public float speed = 5;

    bool mEmit;

    Agent mLastAgent;
    Collider mLastCollider;


    void Start() {
	    direction = body.right; //Transform.forward is the Z axis

        // The sound's hearing range matches the zone's length along x. Abs keeps it positive when
        // the scale is mirrored.
        windSound.audioSource.maxDistance = Mathf.Abs(body.localScale.x);

        if (emitOnStart) {
            StartEmit();
        }
	}

    public void StartEmit() {
        if (mEmit)
            return;

        mEmit = true;

        // Particles are optional, but windSound and boxCollider are used unchecked.
        if (particle != null)
            particle.StartEmit();
        windSound.Play();

        boxCollider.enabled = true;
    }

    public void StopEmit() {
        if (!mEmit)
            return;

        mEmit = false;

        if (particle != null)
            particle.StopEmit();
        windSound.FadeOut();
        
        boxCollider.enabled = false;
    }

    void OnTriggerEnter(Collider sender) {
        OnHitCharacter(sender);
    }

    void OnTriggerStay(Collider sender) {
        OnHitCharacter(sender);
    }

    void OnHitCharacter(Collider collider) {

        // OnTriggerStay fires every physics step, so the Agent lookup is cached per collider. A
        // collider without an Agent caches null and is skipped until a different collider arrives.
        if (mLastCollider != collider) {
            mLastCollider = collider;
            mLastAgent = mLastCollider.GetComponent<Agent>();
        }

        if (mLastAgent == null)
            return;

        mLastAgent.OnWind(direction, speed);
    }



    //Editor OnDrawGizmos
    void OnDrawGizmos() {

        if (body == null)
            return;

        Color color = new Color(1, 1, 0, 1);

        if (Application.isPlaying) {
            color.a = mEmit ? 1 : 0.3f;
        }
        else {
            color.a = emitOnStart ? 1 : 0.3f;
        }

        Gizmos.color = color;

        direction = body.right; //Transform.forward is the Z axis



        float thickness = 0.6f;


        // The grid is inset by the arrow thickness.
        float width = body.localScale.x - thickness;
        float height = body.localScale.y - thickness;

        float targetAngle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg; //Atan2 has sign, so on the left should be negative
        



        const float ArrowSize = 3f;

        // Gives the number of columns. For width 8 this is ceil(8/3)=3, plus 1, so 4 columns
        // spaced 8/3≈2.67 apart.
        float restWidth = Mathf.Max(1, Mathf.Ceil(width / ArrowSize)) + 1;
        float restHeight = Mathf.Max(1, Mathf.Ceil(height / ArrowSize)) + 1;

        float restWidthStep = width / (restWidth - 1);
        float restHeightStep = height / (restHeight - 1);

        Vector3 basePoint = body.position + body.right * body.localScale.x / 2;
        
        // Since (count-1)*step equals width or height, this moves half the grid back from
        // basePoint, centring it there.
        Vector3 topLeft = basePoint - body.right * (restWidth - 1)* restWidthStep / 2 - body.up * (restHeight - 1)*restHeightStep / 2;

        for (int i = 0; i < restHeight; i++) {
            for (int j = 0; j < restWidth; j++) {
                DrawTriangle(topLeft + body.right * j * restWidthStep + body.up * i * restHeightStep, thickness, targetAngle);
            }
        }
        
        Gizmos.DrawIcon(basePoint, "wind");
    }

    void DrawTriangle(Vector3 point, float size, float rotation) {

        const float Deg2Rad = 0.017453292f;//Mathf.PI / 180

        float radius = size / 2;

        // The tip sits at 0° and the back corners at ±120° on a circle of radius size/2. Only the
        // two lines from the tip are drawn, which makes a chevron. The offsets lie in the world XY
        // plane.
        float x1 = radius * Mathf.Cos((  0 + rotation) * Deg2Rad);
        float y1 = radius * Mathf.Sin((  0 + rotation) * Deg2Rad);

        float x2 = radius * Mathf.Cos((120 + rotation) * Deg2Rad);
        float y2 = radius * Mathf.Sin((120 + rotation) * Deg2Rad);

        float x3 = radius * Mathf.Cos((-120 + rotation) * Deg2Rad);
        float y3 = radius * Mathf.Sin((-120 + rotation) * Deg2Rad);

        Gizmos.DrawLine(point + new Vector3(x1, y1), point + new Vector3(x2, y2));
        Gizmos.DrawLine(point + new Vector3(x1, y1), point + new Vector3(x3, y3));
    }
}
