/*
 * Loads artifact prefabs from Resources under Artifact. Each pool index packs two numbers as
 * a*1024 + r, so 2050 splits into a=2 and r=2.
 */
using UnityEngine;

public class ArtifactPool : GameObjectPool<ArtifactController>
	{
	public ArtifactPool (int capacity) : base(capacity, null)
	{
	}

	public override GameObject LoadPrefab (int poolIndex)
	{
		var a = poolIndex / 1024;
		var r = poolIndex % 1024;
		var name = SoManyMe.Artifact.GetResourceName (r, a);
		var resPath = string.Format ("Artifact/{0}", name);
		return Resources.Load (resPath) as GameObject;
	}
}
