using UnityEngine;

/// <summary>
/// A component that a GameObjectPool hands out and takes back. poolIndex picks its pool (several
/// elements map it onto their own key, such as a costume or artifact key), isInPool tells whether it
/// waits in the pool, and cachedTransform is the transform the pool places on Spawn.
/// </summary>
public interface GameObjectPoolElement
{
	int poolIndex { get; set; }
	bool isInPool { get; set; }
	Transform cachedTransform { get; }
}
