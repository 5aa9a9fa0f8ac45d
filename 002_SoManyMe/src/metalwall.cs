/*
 * A wall that explodes incoming rockets, heats up under tank beams and blows up once heat reaches
 * explodeAtHeat. It registers as a tank target in Start and reports itself as a target only while
 * active.
 */
using UnityEngine;
using System.Collections;

public class MetalWall : Agent, ITankTarget {
    public SFX defenseSound;
    public SFX explodeSound;
    public SFXSet sound;

    public Renderer plane;
    private Material mWallMaterial;

    public float explodeAtHeat = 1f;
    public float heatPerBeam = 0.3f;
    public float cooldownSpeed = -0.5f;
    private float mHeat;

    void Start() {
        World.current.AddTankTarget(this);
    }

    public override void OnHitRocket(Agent rocket, Vector3 hitPoint) {
        sound.Play(defenseSound);
        rocket.Explode(hitPoint);
    }

    public override void OnHitTankieBeam(Agent sender) {
        // With the defaults, four beams with no cooling between them reach 1.2 and explode the
        // wall; three reach only 0.9.
        mHeat += heatPerBeam;

        if (mHeat >= explodeAtHeat) {
            Explode();
            return;
        }
        StopAllCoroutines();
        // Restarting the coroutine keeps a single cooldown loop running.
        StartCoroutine(StepCooldown());
    }

    IEnumerator StepCooldown() {
        if (mWallMaterial == null) {
            mWallMaterial = plane.material;
        }

        while (true) {
            float dt = Time.deltaTime;

            // cooldownSpeed is negative, so by default heat falls 0.5 per second and stops at
            // zero; the tint shifts from white at heat 0 to red at heat 1.
            mHeat = Mathf.Max(0, mHeat + cooldownSpeed * dt);
            mWallMaterial.SetColor("_Color", Color.Lerp(Color.white, Color.red, mHeat));

            if (mHeat <= 0) {
                break;
            }
            yield return null;
        }
    }

    public override void Explode() {
        sound.Play(explodeSound);
        World.camera.Quake(1f, 0.3f);
        World.current.SpawnAgent(Family.FX_BIG_BOMB, body.position, Quaternion.identity);
        World.current.SpawnAgent(Family.FX_FIREWORK, body.position, Quaternion.identity);
        gameObject.SetActive(false);
    }

    public Agent GetTankTarget() {
        if (gameObject.activeSelf) {
            return this;
        }
        return null;
    }
}
