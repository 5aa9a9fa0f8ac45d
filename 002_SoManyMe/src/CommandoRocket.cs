/*
 * Moves a rocket in a straight line along direction at speed, and decides how it ends on contact.
 * Explode shows an impact effect and sound once per registration, tracked by mHasExploded, which
 * OnUnregister clears. ExplodeWithOutSound is used when it meets another rocket on the agent
 * layer, so only that rocket's Explode adds a sound. Hits on handlerMask layers that carry an
 * Agent go to that agent's OnHitRocket; every other hit explodes it.
 */
using UnityEngine;

public class CommandoRocket : Rocket {
    public LayerMask handlerMask;
	
    public SFX hitSound;
    public SFXSet sound;

    public float bulletSkin;
    protected bool mHasExploded;
    
    public override int family { get { return Family.COMMANDO_BULLET; } }
    
    protected virtual void Update() {
        float dt = Time.deltaTime;
        // Distance is speed times frame time, so travel per second stays the same at any frame
        // rate.
        Move(direction, speed * dt);
    }

    public override void OnUnregister() {
        mHasExploded = false;
        base.OnUnregister();
    }
    
    public override void Explode(Vector3 hitPoint) {
        if (!mHasExploded) {
            mHasExploded = true;

            if (World.camera.IsPointVisible(hitPoint, 3f)) {
                World.current.SpawnAgent(Family.FX_ROCKET_IMPACT, hitPoint, Quaternion.identity);
                sound.Play(hitSound);
            }
        }
        base.Explode(hitPoint);
    }
    
    public virtual void ExplodeWithOutSound(Vector3 hitPoint) {
        if (!mHasExploded) {
            mHasExploded = true;
			
            if (World.camera.IsPointVisible(hitPoint, 3f)) {
                World.current.SpawnAgent(Family.FX_ROCKET_IMPACT, hitPoint, Quaternion.identity);
            }
        }
        base.Explode(hitPoint);
    }
    
    protected override void OnRocketHitObject(Collider sender, Vector3 hitPoint) {
        int layer = sender.gameObject.layer;

        {
            if (layer == World.AGENT_LAYER) {
                var agent = sender.GetComponent<Rocket>();
                agent.Explode(hitPoint);
                ExplodeWithOutSound(hitPoint);
                return;
            }
        }
		
        if (mDeactivated) {
            Explode(hitPoint);
            return;
        }
		
        int mask = 1 << layer;
		
        // Each layer is one bit of the mask: layer 9 tests the bit with value 512.
        if ((handlerMask.value & mask) > 0) {
            Agent other = sender.GetComponent<Agent>();
            if (other != null) {
                other.OnHitRocket(this, hitPoint);
                return;
            }
        }
		
        Explode(hitPoint);
    }
}
