using UnityEngine;

/// <summary>
/// Gives the GameObject that a GameObjectPool copies when the pool of poolIndex has no unused item
/// left, or null when there is none.
/// </summary>
public delegate GameObject GameObjectPoolLoader(int poolIndex);
