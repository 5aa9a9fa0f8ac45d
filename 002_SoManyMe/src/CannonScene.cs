/*
 * Shows a one-time tutorial line about the trampoline and cannon fire. It waits frame by frame
 * until the assigned block has exploded, then records the CANNON story and commits the profile.
 */
using UnityEngine;
using System.Collections;
using SoManyMe;
using System.Collections.Generic;

public class CannonScene : ChatScene
{
	public	bool		debug;
	public	BreakableBlock	block;

	public override IEnumerator StepPlay()
	{
		if (debug == false && Preference.profile.HasEarnStory(Story.CANNON))
		{
			yield break;
		}
		GUIBooth gui = World.current.gui;

		gui.ShowTutorial(
			Localized.Text("The [orange]Trampoline[-] can also bounce cannon fire.")
		);

		while (block.HasExploded() == false)
		{
			yield return null;
		}

		gui.HideTutorial();

		Preference.profile.EarnStory(Story.CANNON);
		Preference.profile.Commit();
	}
}
