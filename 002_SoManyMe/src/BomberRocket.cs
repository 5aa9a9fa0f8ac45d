/*
 * Drives a rocket that falls under gravity while spinning, and decides how it ends on contact.
 * OnRegister sets a downward speed and a random spin sign, and Update applies both each frame.
 * OnRocketHitObject picks one outcome: exploding, exploding quietly next to another rocket, or
 * handing the hit to an agent when the rocket is below effectiveHeight. mHasExploded limits the
 * impact effect and sound to one per registration, and OnUnregister clears it.
 */
using UnityEngine;

public class BomberRocket : Rocket {
    public LayerMask bulletMask;
    public LayerMask handlerMask;
	
    public SFX hitSound;
    public SFXSet sound;

    public float bulletSkin;
    protected bool mHasExploded;

    public float effectiveHeight;

    public override int family { get { return Family.BOMBER_ROCKET; } }
	
    public override void OnUnregister() {
        mHasExploded = false;
        base.OnUnregister();
    }

    /// <summary>
    /// The impact effect and sound are skipped when the point is not visible or the rocket has
    /// already exploded, but base.Explode still runs on every call.
    /// </summary>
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

    public float gravity = -10f;
    float mDirection = -1f;
    public override void OnRegister() {
        speed = -10f;
        mDirection = Random.value > 0.5f ? 1 : -1;

        base.OnRegister();
    }

    void Update() {
        float dt = Time.deltaTime;
        // speed is signed. From -10, with gravity -10 and dt 0.1, it becomes -11, so the rocket
        // moves 1.1 units along -up; the sign is moved into direction so Move gets a positive
        // length.
        speed += gravity * dt;
        Vector3 direction = Vector3.up;

        float _speed = speed * dt;

        if (_speed < 0) {
            _speed = -_speed;
            direction = -direction;
        }

        Move(direction, _speed);

        // Spins 200 degrees per second, in the direction chosen by the coin toss in OnRegister.
        body.Rotate(Vector3.forward, mDirection * 200 * dt);
    }

    protected override void OnRocketHitObject(Collider sender, Vector3 hitPoint) {
        int layer = sender.gameObject.layer;

        {
            if (layer == World.AGENT_LAYER) {
                var agent = sender.GetComponent<Rocket>();
                agent.Explode(hitPoint);
                // The other rocket's Explode handles its own sound, so this one explodes quietly.
                ExplodeWithOutSound(hitPoint);
                return;
            }
        }
		
        if (mDeactivated) {
            Explode(hitPoint);
            return;
        }
		
        int mask = 1 << layer;

        if ((handlerMask.value & mask) > 0) {
            Agent other = sender.GetComponent<Agent>();
            if (other != null) {
                // Example: with effectiveHeight 2 and y 1.5 the agent handles the hit (MetalWall
                // explodes it with its defense sound); at y 2 or above the rocket simply explodes.
                if (body.position.y < effectiveHeight) {
                    other.OnHitRocket(this, hitPoint);
                }
				else {
					Explode(hitPoint);
				}
                return;
            }
        }
		
        Explode(hitPoint);
    }
}
