/*
 * Moves a projectile step by step with a swept collision cast and passes the first new contact to
 * an overridable hit handler. Move casts over the step distance with the rocket's own collider
 * off, then either stops at the contact and reports it or advances the full distance. Subclasses
 * change the cast through Linecast and the reaction through OnRocketHitObject; by default a hit
 * despawns the rocket.
 */
using UnityEngine;
public class Rocket : Agent {
     // SETUP INSPECTOR
     public Collider rocketCollider;
     public LayerMask collisionMask;
     public float collisionRadius = .5f;
     public float skin = .1f;
     public Vector3 direction;
     public float speed;
     public Transform target;
     // RUNTIME STATE
    protected Vector3 mLastHitPoint;
    protected float mLastHitDistance;
    protected bool mDeactivated;
    // SCRATCHPAD
    private Collider mLastVictim;
    private Vector3  mLastVictimHitPoint;
     // AGENT INTERFACE
    public override void OnUnregister() {
        mLastVictim = null;
        mDeactivated = false;
        base.OnUnregister();
    }
    /// <summary>
    /// The cast starts skin units behind the origin and runs skin units longer, so a surface
    /// already touching the rocket is still found. Subtracting skin measures from the true origin,
    /// which can give a negative distance.
    /// </summary>
    protected virtual bool Linecast(Vector3 direction, float distance, Vector3 o, out RaycastHit hit) {
        bool result = false;

        if( collisionRadius > 0f ){
            result = Physics.SphereCast(
                o - direction*skin, collisionRadius, 
                direction, out hit, distance+skin, 
                (int)collisionMask
            );
        } else {
            result = Physics.Raycast(
                o - direction*skin,
                direction, out hit,
                distance+skin,
                (int)collisionMask
            );
        }

        if( result ) {
            mLastHitDistance = hit.distance - skin;
        }
        return result;
    }
     public void Move(Vector3 direction, float distance){
        Vector3 position = body.position;
        bool hasHit = false;
        RaycastHit hit;

        // The flag lets hit handling treat rockets caught by a reset differently; OnUnregister
        // clears it.
        if(World.current.isResettingLevel) {
            mDeactivated = true;
        }

        // With its own collider off, the cast cannot hit the rocket itself.
        if( rocketCollider != null ){
            rocketCollider.enabled = false;
            
            hasHit = Linecast(direction, distance, position, out hit);
            
            rocketCollider.enabled = true;
        } else {
            hasHit = Linecast(direction, distance, position, out hit);
        }

        if( hasHit ){
            mLastHitPoint = hit.point;
            // A hit is reported if it is on a new collider, or more than 1 unit away in x or y
            // from the last reported point. A repeat hit near the same point is passed through at
            // full distance.
            if( mLastVictim != hit.collider ||
                IsFarApart(mLastVictimHitPoint - hit.point)) {
                body.position += mLastHitDistance * direction;
                mLastVictim = hit.collider;
                mLastVictimHitPoint = hit.point;
                OnRocketHitObject(mLastVictim, hit.point);
            } else {
                body.position += distance * direction;
            }
        } else {
                body.position += distance * direction;
        }
     }
    /// <summary>
    /// Checks x and y only: (0.5, -1.2, 5) counts as far apart because y is below -1.
    /// </summary>
    private bool IsFarApart(Vector3 distance) {
        if(distance.x < -1f){ return true; }
        if(distance.x >  1f){ return true; }
        if(distance.y < -1f){ return true; }
        if(distance.y >  1f){ return true; }
        return false;
    }
     public void ReloadLaunchRotation() {
          body.rotation = FromRightToRotation(direction);
     }
     /// <summary>
     /// Gives the z rotation that turns local +x toward b; (0, 1) gives 90 degrees.
     /// </summary>
     private Quaternion FromRightToRotation(Vector3 b){
          float d = Mathf.Atan2(b.y, b.x);
          return Quaternion.Euler(0f, 0f, d*Mathf.Rad2Deg);
     }
    public virtual void Launch() {}
    public override void Explode( Vector3 point ) {
        World.current.DespawnAgent(this);
    }

    // ROCKET OVERRIDES
     protected virtual void OnRocketHitObject( Collider sender, Vector3 hitPoint ) {
        Explode(hitPoint);
     }
     /// <summary>
     /// Any other rocket type maps to key 0.
     /// </summary>
     public static int GetRocketKey(RocketType rocketType){
        switch(rocketType){
            case( RocketType.SmallRocket ):
            return Family.SMALL_ROCKET;

            case( RocketType.CommandoBullet ):
            return Family.COMMANDO_BULLET;
        }
        return 0;
     }
    private void OnDrawGizmosSelected() {
        Gizmos.color = Color.red;
        if(collisionRadius > 0f){
            Gizmos.DrawWireSphere(transform.position, collisionRadius);
        }

    }
}
