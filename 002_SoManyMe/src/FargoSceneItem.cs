/*
 * Agent scene item that picks its agent from the current world's Fargo data by character, just
 * before each new clip takes over. Player takes the world's main fargo. Characters other than
 * Player and the three children keep whatever agent was already assigned. Nothing happens while
 * there is no current world or Fargo list.
 */
using UnityEngine;

public class FargoSceneItem : AgentSceneItem
{
	public enum Character
	{
		Player = 0,
		Child1 = 11,
		Child2 = 12,
		Child3 = 13,
		Filo = 1,
		Brainy = 2,
		MeToo = 3,
		Sturdy = 4,
		Generi = 5,
		Silly = 6
	}

	public Character character;


	public void ReloadAgent () {
		if (World.current == null) {
			return;
		}
		if (World.current.mFargos == null) {
			return;
		}
		var fargoCount = World.current.mFargos.Count;
		if (character == Character.Player) {
			agent = World.current.fargo;
		} else if (character == Character.Child1) {
			// Each child requires one more Fargo than its index: Child1 needs more than 1 and
			// takes index 1. Other characters leave agent unchanged.
			if (fargoCount > 1) {
				agent = World.current.mFargos[1];
			}
		} else if (character == Character.Child2) {
			if (fargoCount > 2) {
				agent = World.current.mFargos[2];
			}
		} else if (character == Character.Child3) {
			if (fargoCount > 3) {
				agent = World.current.mFargos[3];
			}
		}
	}

	protected override void OnChangeClip (SceneItemClip newClip) {
		// A null clip skips both the reload and the base call.
		if (newClip == null) {
			return;
		}
		ReloadAgent();
		base.OnChangeClip(newClip);
	}
}
