/*
 * Pool of costume instances whose prefabs load from Resources, by name, from one integer key that
 * packs skin and costume.
 */
using SoManyMe;
using UnityEngine;

public class CostumePool: GameObjectPool<CostumeController>
{
	public CostumePool(int capacity):base(capacity, null)
	{
	}
	
	public override GameObject LoadPrefab(int poolIndex)
	{
		// Key layout is skin * 1024 + costume; e.g. 2050 decodes to skin 2, costume 2.
		int skin = poolIndex / 1024;
		int costume = poolIndex % 1024;
		string name = SoManyMe.Costume.GetResourceName(costume, skin);
		string assetURL = string.Format("Costume/{0}", name);
		GameObject gameObject = Resources.Load(assetURL) as GameObject;
		// A missing asset is logged, and null is returned to the pool.
		if(gameObject == null)
			Debug.Log("missing:costume: " + assetURL);
		return gameObject;
	}
}
