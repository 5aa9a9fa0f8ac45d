/*
 * Plays the configured sound on this object when it wakes and whenever it is reused.
 */
using UnityEngine;
public class AwakeSound : MonoBehaviour {
	public SoundEffect sound;
	public virtual void Awake() {
		sound.PlaySound(gameObject);
	}
	public virtual void OnReuseEntity() {
		sound.PlaySound(gameObject);
	}
}
