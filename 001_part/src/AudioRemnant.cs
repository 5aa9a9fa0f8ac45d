/*
 * Destroys its object once the attached audio stops playing; MakePersist keeps it alive across
 * level loads.
 */
using UnityEngine;

[System.Serializable]
public class AudioRemnant : MonoBehaviour
{
	
	public AudioRemnant () {}
	
	public void Start ()
	{
	
	}
	
	public void Update ()
	{
		if (!gameObject.audio.isPlaying)
			Destroy(gameObject);
	}
	
	public void MakePersist ()
	{
		DontDestroyOnLoad(gameObject);
	}
}
