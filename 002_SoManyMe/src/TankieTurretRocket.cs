/*
 * A gravity-driven rocket fired by the turret. Launch shows the plane and starts a per-frame
 * coroutine that spins the body, adds gravity to velocity and moves by velocity times the frame
 * step. On a hit it either explodes at once or, with a splash radius, damages nearby agents first.
 * Both paths end in StepExplode, which plays a sound, shakes the camera and despawns the rocket
 * after 0.5 s. While the plane is active, the rocket has not yet exploded or splashed. Level
 * resets despawn it through IResettable.
 */
using UnityEngine;
using System.Collections;

public class TankieTurretRocket : Rocket, IResettable
{
    public override int family
    {
        get
        {
            return Family.TANKIE_TURRET_ROCKET;
        }
    }

    void Awake()
    {
        // Registered once per instance in Awake, so a level reset despawns every rocket that
        // exists.
        World.current.AddResettable(this);
    }

    public Vector3 velocity;
    public float gravity = -30f;
    public float rotationSpeed = 3f;

    public GameObject plane;
    public SFX explodeSound;
    public SFXSet sound;
    public ParticleSystem particle;
    public LayerMask handlerMask;

    public float splashRadius = 2f;
    public int maxSplashKills = 3;

    IEnumerator StepUpdate()
    {
        while(true)
        {
            float dt = Time.smoothDeltaTime;
            body.Rotate(0f, 0f, rotationSpeed * dt);
            // Example: gravity -30 with a 0.02 s step lowers velocity.y by 0.6 per frame.
            velocity.y += gravity * dt;

            Vector3 diff = velocity * dt;
            float length = diff.magnitude;
            // Move takes a unit direction and a distance, so a zero step is skipped to avoid
            // dividing by zero.
            if(length > 0f)
            {
                Move(diff / length, length);
            }

            yield return null;
        }
    }

    public override void Launch()
    {
        SMMTools.SetActive(plane, true);
        StartCoroutine(StepUpdate());
    }

    public void OnResetLevel()
    {
        World.current.DespawnAgent(this);
    }

    public override void Explode(Vector3 hitPoint)
    {
        // An inactive plane means the rocket has already exploded or splashed, so repeated hits do
        // nothing.
        if (SMMTools.GetActive(plane) == false)
        {
            return;
        }

        SMMTools.SetActive(plane, false);
        StopAllCoroutines();
        particle.Stop();
        World.current.SpawnAgent(Family.FX_SHOT_EXPLODE, hitPoint, Quaternion.identity);
        StartCoroutine(StepExplode());
    }

    IEnumerator StepExplode()
    {
        sound.Play(explodeSound);
        World.camera.Quake(0.5f, 0.5f);

        yield return new WaitForSeconds(0.5f);

        World.current.DespawnAgent(this);
    }

    public override void OnUnregister()
    {
        particle.Clear();

        velocity = Vector3.zero;
        StopAllCoroutines();
        base.OnUnregister();
    }

    protected override void OnRocketHitObject(Collider sender, Vector3 hitPoint)
    {
        int layer = sender.gameObject.layer;
        // A collider on the agent layer is treated as another rocket, and both blow up.
        if(layer == World.AGENT_LAYER)
        {
            Rocket rocket = sender.GetComponent<Rocket>();
            rocket.Explode(hitPoint);
            Explode(hitPoint);
        }
        else
        {
            // With mDeactivated set, the rocket only explodes and calls no agent.
            if (mDeactivated)
            {
                Explode(hitPoint);
                return;
            }

            if(splashRadius > 0f)
            {
                StopAllCoroutines();
                StartCoroutine(StepSplash());
            }
            else
            {
                int layer1 = sender.gameObject.layer;
                int mask = (1 << layer1);
                // Only a collider whose layer bit is in handlerMask and that carries an Agent gets
                // OnHitRocket, and in that case the method returns without calling Explode.
                if ((handlerMask.value & mask) > 0)
                {
                    Agent agent = sender.GetComponent<Agent>();
                    if (agent != null)
                    {
                        agent.OnHitRocket(this, hitPoint);
                        return;
                    }
                }
                Explode(hitPoint);
            }
        }
    }

    /// <summary>
    /// Hits at most maxSplashKills agents inside splashRadius. It waits 0.1 s after each collider
    /// in handlerMask, except when reaching the limit breaks the loop. Example: five agents and a
    /// limit of 3 give three hits and 0.2 s of waiting before StepExplode.
    /// </summary>
    IEnumerator StepSplash()
    {
        if (SMMTools.GetActive(plane) == false)
        {
            yield break;
        }

        // Hiding the plane first makes any Explode call during the splash return early.
        SMMTools.SetActive(plane, false);
        particle.Stop();
        World.current.SpawnAgent(Family.FX_SMOKE_BOMB, body.position, Quaternion.identity);

        Collider[] senders = Physics.OverlapSphere(body.position,
            splashRadius, collisionMask);

        int kills = 0;
        for(int i = 0; i < senders.Length; ++i)
        {
            Collider victim = senders[i];
            int victimLayer = victim.gameObject.layer;
            int mask = (1 << victimLayer);
            if ((handlerMask.value & mask) > 0)
            {
                Agent agent = victim.GetComponent<Agent>();
                if (agent != null)
                {
                    ++kills;
                    agent.OnHitRocket(this, body.position);
                    if(kills >= maxSplashKills)
                    {
                        break;
                    }
                }

                yield return new WaitForSeconds(0.1f);
            }
        }

        StartCoroutine(StepExplode());
    }
}
