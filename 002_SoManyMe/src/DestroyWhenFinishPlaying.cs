using UnityEngine;

public class DestroyWhenFinishPlaying : MonoBehaviour {
	AudioSource aus;
	
	// Use this for initialization
	void Start () {
		aus = audio;
	}
	
	// Update is called once per frame
	void Update () {
		// Destroys the object on the first frame the source is not playing, so a clip with a play
		// delay is removed at once.
		if (!aus.isPlaying) {
			Destroy(gameObject);
		}
	}
}
