/*
 * Makes a destructible wall that tanks can target. Rockets explode on it and whip hits play a
 * random quake animation. Each scream adds heat, which cools over time and tints the wall from
 * white to red. Reaching `explodeAtHeat` destroys it.
 */
using UnityEngine;
using System.Collections;

public class WoodenWall : Agent, ITankTarget
{
    public SFX explodeSound;
    public SFXSet sound;
    
    Material mWallMaterial;

    float mHeat;
    public float explodeAtHeat = 1;
    public float heatPerScream = 0.3f;
    public float cooldownSpeed = -0.5f;
    public Animation clip;

    public Renderer plane;

    void Start()
    {
        World.current.AddTankTarget(this);
    }

    public override void OnHitRocket(Agent rocket, Vector3 hitPoint)
    {
        rocket.Explode(hitPoint);
    }
    
    public override void OnHitDragolaWhip(Agent dragola)
    {
        clip.Play(Random.value < 0.5f ? "quake1" : "quake2");
    }
    
    public override void OnHitDragolaScream(Agent dragola)
    {
        // With the defaults (0.3 per scream, explode at 1), four quick screams reach 1.2 and
        // explode; slower screams lose heat to cooling in between.
        mHeat += heatPerScream;
        if (mHeat >= explodeAtHeat)
        {
            Explode();
        }        
        else
        {
            // Each scream that does not explode restarts the cooldown, so only one cooling loop
            // runs at a time.
            StopAllCoroutines();
            StartCoroutine(StepCooldown());
        }
    }

    IEnumerator StepCooldown()
    {
        if (mWallMaterial == null) mWallMaterial = plane.material;
        for (;;)
        {
            float dt = Time.deltaTime;
            // `cooldownSpeed` is negative, so heat drops 0.5 per second by default and stops at 0,
            // which ends the loop.
            mHeat = Mathf.Max(0, mHeat+cooldownSpeed*dt);
            // The tint follows heat directly, fully red at heat 1; `plane.material` is fetched
            // once and reused.
            mWallMaterial.SetColor("_Color", Color.Lerp(Color.white, Color.red, mHeat));
            if (mHeat <= 0) break;
            yield return null; // StepCooldown
        }
    }

    public override void Explode()
    {
        sound.Play(explodeSound);
        World.camera.Quake(1, 0.3f);
        World.current.SpawnAgent(Family.FX_BIG_BOMB, body.position, Quaternion.identity);
        World.current.SpawnAgent(Family.FX_FIREWORK, body.position, Quaternion.identity);
        // Deactivating the wall makes `GetTankTarget` return null, so tanks stop aiming at it.
        gameObject.SetActive(false);
    }    

    public Agent GetTankTarget()
    {
        if (gameObject.activeSelf) return this;
        return null;
    }
}
