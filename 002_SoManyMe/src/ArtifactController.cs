/*
 * Pooled artifact whose pool index is stored in artifactKey, so setting either one sets both. The
 * pool uses body as the object's transform.
 */
using UnityEngine;
using SoManyMe;

public class ArtifactController : MonoBehaviour, ResourcePoolElement, GameObjectPoolElement {

	public int artifactKey;
	public Transform body;

	#region ResourcePoolElement implementation

	public int resourceIndex { get; set; }

	#endregion

	#region GameObjectPoolElement implementation

	public int poolIndex {
		get {
			return artifactKey;
		}
		set {
			artifactKey = value;
		}
	}

	public bool isInPool { get; set; }

	public Transform cachedTransform {
		get {
			return body;
		}
	}

	#endregion

}
