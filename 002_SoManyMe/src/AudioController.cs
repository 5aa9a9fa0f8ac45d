/*
 * Lazily finds and caches the scene's AudioController on first Instance access; PauseAll and
 * Resume flip Unity's global AudioListener pause flag.
 */
using UnityEngine;

public class AudioController : MonoBehaviour 
{
	[SerializeField]
	public float globalSfxVolume = 1f;
	
	static AudioController instance;
	
	public static AudioController Instance
	{
		get {
			if (instance == null)
			{
				instance = (AudioController) FindObjectOfType(typeof(AudioController));
			}
			return instance;
		} 
	}
	
    public void PauseAll ()
	{
		AudioListener.pause = true;
	}

    public void Resume ()
	{
		AudioListener.pause = false;
	}

}
