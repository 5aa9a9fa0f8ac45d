using System.Collections.Generic;
using UnityEngine;
using SoManyMe;

/// <summary>
/// Components of type T kept for reuse, in one ResourcePool per poolIndex. Spawn hands out an unused
/// item of that index, or copies the index's prefab when there is none; Despawn turns an item off and
/// takes it back, also one the pool has never seen, such as objects placed in the scene. The
/// capacity is only the starting size of each pool: pools grow as needed.
/// </summary>
public class GameObjectPool<T> where T : Component, GameObjectPoolElement, ResourcePoolElement
{
	private int mCapacity;
	private GameObjectPoolLoader mLoader;
	private Dictionary<int, ResourcePool<T>> mPools;
	private Dictionary<int, GameObject> mPrefabs;

	/// <summary>
	/// loader may be null: then prefabs come from AddPrefab, from an override of LoadPrefab, or the
	/// pool only reuses the items despawned into it.
	/// </summary>
	public GameObjectPool(int capacity, GameObjectPoolLoader loader)
	{
		mCapacity = capacity;
		mLoader = loader;
		mPools = new Dictionary<int, ResourcePool<T>>();
		mPrefabs = new Dictionary<int, GameObject>();
	}

	/// <summary>
	/// The prefab for a pool index that has none yet; asked once per index, the result is kept.
	/// </summary>
	public virtual GameObject LoadPrefab(int poolIndex)
	{
		if (mLoader == null)
			return null;
		return mLoader(poolIndex);
	}

	/// <summary>
	/// Sets the prefab copied for poolIndex, in place of the loader's.
	/// </summary>
	public void AddPrefab(int poolIndex, GameObject prefab)
	{
		mPrefabs[poolIndex] = prefab;
	}

	/// <summary>
	/// The pool of poolIndex, made empty on first use, so never null.
	/// </summary>
	public ResourcePool<T> GetPool(int poolIndex)
	{
		ResourcePool<T> pool;
		if (!mPools.TryGetValue(poolIndex, out pool)) {
			pool = new ResourcePool<T>(mCapacity);
			mPools[poolIndex] = pool;
		}
		return pool;
	}

	public int CountUnusedItems(int poolIndex)
	{
		ResourcePool<T> pool;
		if (!mPools.TryGetValue(poolIndex, out pool))
			return 0;
		return pool.CountUnusedItems();
	}

	/// <summary>
	/// Places an unused item of poolIndex at position and rotation and turns it on. With no unused
	/// item left a new one is copied from the prefab; returns null only when there is no prefab (or
	/// it has no T).
	/// </summary>
	public T Spawn(int poolIndex, Vector3 position, Quaternion rotation)
	{
		ResourcePool<T> pool = GetPool(poolIndex);
		T item = pool.Use();
		// Items destroyed while they waited (a scene object, a Destroy call) compare equal to null
		// without being null; they are dropped.
		while (item == null && !object.ReferenceEquals(item, null)) {
			pool.Remove(item);
			item = pool.Use();
		}
		if (item == null) {
			item = CreateItem(poolIndex, position, rotation);
			if (item == null)
				return null;
			pool.Add(item);
			pool.Use();
		}

		item.poolIndex = poolIndex;
		item.isInPool = false;
		Transform t = item.cachedTransform;
		if (t == null)
			t = item.transform;
		t.position = position;
		t.rotation = rotation;
		SMMTools.SetActive(item.gameObject, true);
		return item;
	}

	/// <summary>
	/// Turns the item off and makes it unused in its pool (the pool of its poolIndex), adding it
	/// there if it came from elsewhere. Despawning an unused item again changes nothing.
	/// </summary>
	public void Despawn(T item)
	{
		ResourcePool<T> pool = FindPool(item);
		SMMTools.SetActive(item.gameObject, false);
		item.isInPool = true;
		pool.Release(item);
	}

	private ResourcePool<T> FindPool(T item)
	{
		ResourcePool<T> pool = GetPool(item.poolIndex);
		if (pool.Contains(item))
			return pool;
		// An item whose poolIndex changed since it was spawned still goes back to the pool that
		// counts it as used.
		foreach (ResourcePool<T> other in mPools.Values) {
			if (other.Contains(item))
				return other;
		}
		return pool;
	}

	private T CreateItem(int poolIndex, Vector3 position, Quaternion rotation)
	{
		GameObject prefab;
		if (!mPrefabs.TryGetValue(poolIndex, out prefab) || prefab == null) {
			// A missing prefab gives null; the loaders that care (World, CostumePool) log it.
			prefab = LoadPrefab(poolIndex);
			if (prefab == null)
				return null;
			mPrefabs[poolIndex] = prefab;
		}

		GameObject copy = (GameObject)Object.Instantiate(prefab, position, rotation);
		T item = copy.GetComponent<T>();
		if (item == null) {
			Debug.LogError("pool:" + prefab.name + " has no " + typeof(T).Name);
			Object.Destroy(copy);
			return null;
		}
		return item;
	}
}
