using UnityEngine;

public class GameObjectInstantiate : MonoBehaviour {
	public GameObject gameObject;
	
	// Use this for initialization
	void Start () {
		// The field hides Component.gameObject, so this instantiates the assigned object rather
		// than this one.
		Instantiate(gameObject);
	}
}
