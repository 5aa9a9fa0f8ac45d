using System;
using UnityEngine;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;
/// <summary>
/// Serializable so its fields show up in the inspector of the component that holds it.
/// </summary>
[Serializable]
public class SoundEffect {
	// new class added for multiple sound play
	// an sound effect container to handle randomization, boundary checking, loop etc.
	public AudioClip[] audioClips;
	/// <summary>
	/// Sets the pitch spread around 1. For example, 0.1 gives a pitch between 0.9 and 1.1.
	/// </summary>
	public float pitchRandomness;
	public float volume = 1;
	public bool roundRobin;
	public bool checkBoundary = true;
	public bool loop;
	public float delay = 0.2f;
	public ShuffleBag probability;
	public bool concurrentMode;
	public bool oneShotMode;
	public bool remnantMode;
	public bool persistMode;
	public GameObject audioRemnant;
	
	/// <summary>
	/// World units of slack past each screen edge before a sender counts as off-screen.
	/// </summary>
	private float boundaryExtend = 1.3f;
	
	/// <summary>
	/// Game time at which the next non-looping play is allowed. Not saved with the asset.
	/// </summary>
	[NonSerialized] public float cooldownTime;
	
	
	public virtual void PlaySound(GameObject sender, bool boundary) {
	// plays sound on gameobject "sender". using boundary false if no boundary checking is wanted (but only works on main cam)
		// will only play sound if the probability bag results true
		if(!probability.GetResult()) return;
	
		// cancel if cooldown has not passed, unless it is in pause mode
		if(cooldownTime >= Time.time
		&& Time.timeScale > 0) return;
		
		// only works on main camera 
		if(boundary && sender.transform) {
			Transform boundaryCheck = sender.transform;
			Camera cam = Camera.main; // use only mainCamera
			
			if(!cam)
				return;
			
			// viewport from camera to world. value 1 means outside of camera's field view at screen edge
			Vector3 viewPort = cam.ViewportToWorldPoint(new Vector3(1.0f, 1.0f, -15));
			Vector3 viewPort2 = cam.ViewportToWorldPoint(new Vector3(0, 0, -15));
		
			// exit if the object is too much off-screen to use. using z distance -15 because I have to feeling that audio is played only from
			// -15 away (with z distance of -15) rather than from like -17 (don't know or just Unity's default?)	
			if(boundaryCheck.position.x < viewPort2.x - boundaryExtend) return;
			if(boundaryCheck.position.y < viewPort2.y - boundaryExtend) return;
			if(boundaryCheck.position.x > viewPort.x + boundaryExtend) return;
			if(boundaryCheck.position.y > viewPort.y + boundaryExtend) return;
		}
			
		// no audio at all to play or to copy to make copy
		if(!sender.audio) return;
		
		AudioSource source = null;
	
		if (remnantMode) {
			source = MakeAudioRemnant(sender);
			
			if(persistMode)
				source.SendMessage("MakePersist", SendMessageOptions.DontRequireReceiver);
		}
		else if (concurrentMode) {
			// Reuses any idle source and adds another only when all are busy, so sources grow to
			// the peak number of overlapping plays.
			var sources = sender.GetComponents(typeof(AudioSource));
			var foundOne = false;
			for(var i = 0; i < sources.Length; ++i){
				AudioSource a = sources[i] as AudioSource;
				if(!a.isPlaying){
					source = sources[i] as AudioSource;
					foundOne = true;
					break;
				}
			}
			if (!foundOne)
				source = CopyAudioSource(sender);
		} else 
			source = sender.audio;
		
	
		if(audioClips.Length != 0) {
		AudioClip clip;
	
			if(roundRobin)
				clip = audioClips[Random.Range(0, audioClips.Length)];
			else
				clip = audioClips[Random.Range(0, audioClips.Length)];
			
			source.enabled = true;
			source.pitch = Random.Range(1 - pitchRandomness, 1 + pitchRandomness);
			source.volume = volume;
			
			// do nothing if one of the clips is already set on a source
			if(loop) {
				foreach(var c in audioClips) {
					var sources = sender.GetComponents(typeof(AudioSource));
					for(var i = 0; i < sources.Length; ++i){
						AudioSource a = sources[i] as AudioSource;
						if(a.clip == c){
							return;
						}	
					}
				}
				
				source.loop = true;
				source.clip = clip;
				source.Play();
			}
			else {
				// Only non-looping plays start the cooldown.
				cooldownTime = Time.time + delay;
				
				source.volume = volume;
				
				source.clip = clip;
				source.loop = false;
				
				// PlayOneShot lets overlapping clips share one source, while Play restarts the
				// current one.
				if(oneShotMode)
					source.PlayOneShot(clip, volume);
				else
					source.Play();
			}
		}
	}
	
	public virtual void PlaySound(GameObject sender) {
		PlaySound(sender, checkBoundary);
	}
	
	
	public virtual void StopSound(GameObject sender) {
		// For each clip, stops only the first source holding it and clears clip and loop, so the
		// loop check in PlaySound lets it play again.
		foreach(var c in audioClips){
			// if the same audio clip is stopped
			var sources = sender.GetComponents(typeof(AudioSource));
			for(var i = 0; i < sources.Length; ++i){
				AudioSource a = sources[i] as AudioSource;
				if(a.clip == c){
					a.Stop();
					a.clip = null;
					a.loop = false;  
					break;
				}	
			}
		}
	}
	
	// copy an object's audiosource
	private AudioSource CopyAudioSource(GameObject @object) {
		// Copies only priority and spatial settings. Clip, pitch and volume are set by PlaySound
		// afterwards.
		AudioSource source = @object.AddComponent(typeof(AudioSource)) as AudioSource;
		
		// copy the source component over
		source.priority = @object.audio.priority;
		source.panLevel = @object.audio.panLevel;
		source.bypassEffects = @object.audio.bypassEffects;
		source.spread = @object.audio.spread;
		source.minDistance = @object.audio.minDistance;
		source.maxDistance = @object.audio.maxDistance;
		source.rolloffMode = @object.audio.rolloffMode;
		
		return source;
	}
	
	// make copy of audio source as a remnant
	private AudioSource MakeAudioRemnant(GameObject @object) {
		// The remnant is a separate object, so its sound keeps playing if the sender is destroyed.
		GameObject holder = Object.Instantiate(audioRemnant) as GameObject;
		
		// move to original object place and take its audio
		holder.transform.position = @object.transform.position;
		
		return holder.audio;
	}
}
