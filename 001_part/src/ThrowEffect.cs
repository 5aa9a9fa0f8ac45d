/*
 * Moves its object along a simple ballistic path each frame from a coroutine started in Start,
 * without using physics. When pooled, release stops the motion and reuse restarts it from the
 * current position with a fresh random velocity.
 */
using System.Collections;
using UnityEngine;
public class ThrowEffect : MonoBehaviour {
    // simple projectile to use for cheap effects
    // a pilot control that controls object position
    public Vector3 velocity = Vector3.zero;
    public Vector3 acceleration = new Vector3(0, -10, 0);
    public float xRange = 0;
    public float yRange = 0;
    public bool rotate = true;
    private Transform body;
    public virtual void Start() {
        body = transform;
        StartCoroutine_Auto(PlayPilot());
    }
    public virtual IEnumerator PlayPilot() {
        var vel = velocity;
        var accel = acceleration;
        // Random.value lies in [0,1], so an xRange of 2 adds between 0 and 2 to the x speed, a
        // one-sided spread.
        vel.x += xRange * Random.value;
        vel.y += yRange * Random.value;
        for(;;) {
            var dt = Time.deltaTime;
            // Velocity is updated before position, so this frame's acceleration already affects
            // this frame's move.
            vel += accel * dt;
            body.position += vel * dt;
            if(rotate) {
                // Turns the body to face its direction of travel.
                body.LookAt(body.position + vel * dt);
            }
            yield return null;
        }
    }
    public virtual void OnReleaseEntity() {
        StopAllCoroutines();
    }
    public virtual void OnReuseEntity() {
        // Stopping first keeps two flight coroutines from running at once.
        StopAllCoroutines();
        StartCoroutine_Auto(PlayPilot());
    }
}
