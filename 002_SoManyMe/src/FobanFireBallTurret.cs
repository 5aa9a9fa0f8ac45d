/*
 * Spawns fireballs at the body's position with a launch velocity along the body's up axis,
 * constant vertical acceleration, a target and a spin sign, all computed once in Awake. A flag
 * mirrors whether the hint particles are playing.
 */
using UnityEngine;

public class FobanFireBallTurret : MonoBehaviour {
    public ParticleSystem hint;
    public Transform target;
    public Transform body;
    public SFX shootSound;
    public SFXSet sound;
    bool mHint;
    Vector3 mFireballVelocity;
    Vector3 mFireballAcceleration;

    public float launchSpeed = 5f;
    public float gravity = -10f;

    float mRotationDirection = 1f;

    public void PlayHint() {
        mHint = true;
        hint.Play(true);
    }

    public void StopHint() {
        mHint = false;
        hint.Stop(true);
    }

    public bool IsPlayingHint() {
        return mHint;
    }

    void Awake() {
        // These values are cached, so changing launchSpeed or gravity after Awake does not affect
        // later shots.
        mFireballVelocity = launchSpeed * body.up;
        mFireballAcceleration = Vector3.up * gravity;

        // The spin sign depends on the quadrant the body faces: up (0.7, 0.7) gives -1 and (0.7,
        // -0.7) gives 1. A zero x or y falls to the else branches.
        Vector3 front = body.up;
        if (front.x > 0f) {
            if (front.y > 0f) {
                mRotationDirection = -1f;
            } else {
                mRotationDirection = 1f;
            }
        } else {
            if (front.y > 0f) {
                mRotationDirection = 1f;
            } else {
                mRotationDirection = -1f;
            }
        }
    }

    public void FireOneShot() {
        sound.Play(shootSound, 0.2f);
        FobanFireBall fireball = World.current.SpawnAgent(Family.FOBAN_FIREBALL, body.position, body.rotation) as FobanFireBall;
        // All fields are set before ReloadLaunchRotation and Launch, which are called last.
        fireball.rotationDirection = mRotationDirection;
        fireball.velocity = mFireballVelocity;
        fireball.acceleration = mFireballAcceleration;
        fireball.target = target;
        fireball.ReloadLaunchRotation();
        fireball.Launch();
    }

    void OnDrawGizmos() {
        Gizmos.DrawIcon(transform.position, "bomb");
    }
}
