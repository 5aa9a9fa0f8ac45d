/*
 * A rocket that moves itself every frame, sweeps with a sphere and then a thin ray, and decides by
 * layer what a hit does. Its Linecast toggles one mask bit depending on the world's mEtherizer. On
 * a hit it destroys both rockets when two meet, passes the hit to an agent on a handler layer, or
 * explodes. Impact effects play at most once per flight.
 */
using UnityEngine;

public class SmallRocket : Rocket {
    public LayerMask bulletMask;
    public LayerMask handlerMask;
    private const int FARGO_MASK = 1024;

    public SFX hitSound;
    public SFXSet sound;

    public float bulletSkin;
    protected bool mHasExploded;

    public override int family { 
        get { return Family.SMALL_ROCKET; }
    }
    protected virtual void Update() {
        float dt = Time.deltaTime;
        Move(direction, speed * dt);
    }
    protected override bool Linecast(Vector3 direction, float distance, Vector3 o, out RaycastHit hit) {
        LayerMask currentCollisionMask = collisionMask;
        bool result = false;

        // FARGO_MASK is bit 10, so layer 10 is dropped from the sphere mask while mEtherizer is
        // set and added to it otherwise.
        if(World.current.mEtherizer){
            // skip fargo fakes!
            currentCollisionMask = (LayerMask) (currentCollisionMask & ~FARGO_MASK);
        } else {
            // also detect fargo fake!
            currentCollisionMask = (LayerMask) (currentCollisionMask | FARGO_MASK);
        }

        // This is always a sphere cast, whatever collisionRadius is. A sphere hit wins, and only a
        // miss falls through to the bulletMask ray with its own bulletSkin.
        result = Physics.SphereCast(
            o - direction*skin, collisionRadius, 
            direction, out hit, distance+skin, 
            (int)currentCollisionMask
        );

        if( result ) {
            mLastHitDistance = hit.distance - skin;
            return true;
        }

        result = Physics.Raycast(
            o - direction*bulletSkin,
            direction, out hit,
            distance+bulletSkin,
            (int)bulletMask
        );
        if(result){
            mLastHitDistance = hit.distance - bulletSkin;
        }
        return result;
    }
    public override void OnUnregister() {
        mHasExploded = false;
        base.OnUnregister();
    }
    public override void Explode( Vector3 hitPoint ) {
        // The guard limits effects and sound to one play per flight, while the despawn in
        // base.Explode runs on every call.
        if(!mHasExploded){
            mHasExploded = true;
            if(World.camera.IsPointVisible(hitPoint, 3f) ) {
                World.current.SpawnAgent(Family.FX_ROCKET_IMPACT, hitPoint, Quaternion.identity);
                sound.Play(hitSound);
            }
        }
        base.Explode(hitPoint);
    }
    public virtual void ExplodeWithOutSound( Vector3 hitPoint ) {
        if(!mHasExploded){
            mHasExploded = true;
            if(World.camera.IsPointVisible(hitPoint, 3f) ) {
                World.current.SpawnAgent(Family.FX_ROCKET_IMPACT, hitPoint, Quaternion.identity);
            }
        }
        base.Explode(hitPoint);
    }

    // ROCKET OVERRIDES
    protected override void OnRocketHitObject( Collider sender, Vector3 hitPoint ) {
        int layer = sender.gameObject.layer;
        // When two rockets meet, the other one explodes with sound and this one explodes silently,
        // so only one hit sound plays.
        if(layer == World.AGENT_LAYER) {
            Rocket r = sender.GetComponent<Rocket>();
            r.Explode(hitPoint);
            this.ExplodeWithOutSound(hitPoint);
        } else if( mDeactivated ){
            Explode(hitPoint);
        } else {
            // Example: layer 8 gives bit 256. If handlerMask contains that bit and the collider
            // has an Agent, the agent handles the hit and this rocket does not explode here.
            int layerBit = 1 << layer;
            if( (handlerMask.value & layerBit) > 0 ){
                Agent test = sender.GetComponent<Agent>();
                if( test != null ) {
                    test.OnHitRocket(this, hitPoint); 
                    return;
                }
            } 
            Explode(hitPoint);
        }
    }
}
