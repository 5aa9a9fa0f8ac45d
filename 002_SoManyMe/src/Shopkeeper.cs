/*
 * Villager whose talk, surprise and greeting clips animate only the torso subtree on higher
 * layers, set up before the base clip setup runs.
 */
using UnityEngine;

public class Shopkeeper : Villager
{
	public Transform torso;
	
	public override int family
	{
		get
		{
			return Family.SHOPKEEPER;
		}
	}
	
	protected override void ReloadClip()
	{
		clip["talk"].layer = 10;
		clip["talk"].AddMixingTransform(torso);
		
		clip["surprise"].layer = 4;
		clip["surprise"].AddMixingTransform(torso);
		
		clip["greeting"].layer = 4;
		clip["greeting"].AddMixingTransform(torso);

		base.ReloadClip();
	}
}
