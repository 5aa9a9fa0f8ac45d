using UnityEngine;
public class ReusableParticle : MonoBehaviour {
    // prepare the emitter to use again by making sure it's enabled and emitting
    public virtual void OnReuseEntity() {
        // Searches this object and its children, so nested emitters are switched back on with the
        // root.
        var particleEmitters = GetComponentsInChildren<ParticleEmitter>();
        for(var i = particleEmitters.Length - 1; i >= 0; i--) {
            var particle = particleEmitters[i];
            particle.enabled = true;
            particle.emit = true;
            // enable children emitters too
        }
    }
    // disables the emitter so it does not emit anymore without being destroyed
    public virtual void OnReleaseEntity() {
        // Emitters are only switched off, not destroyed, so a pool can hand the object out again
        // through OnReuseEntity.
        var particleEmitters = GetComponentsInChildren<ParticleEmitter>();
        for(var i = particleEmitters.Length - 1; i >= 0; i--) {
            var particle = particleEmitters[i];
            particle.enabled = false;
            particle.emit = false;
            // disable children emitters too
        }
    }
}
