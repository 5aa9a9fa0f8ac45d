/*
 * Keeps its scene item as an AgentSceneItem in parent, or null for other item kinds.
 */
using UnityEngine;

public class AgentItemClip : SceneItemClip
{
	public AgentSceneItem parent;

	override public void SetSceneItem (SceneItem item)
	{
		base.SetSceneItem (item);
		parent = item as AgentSceneItem;
	}
}
