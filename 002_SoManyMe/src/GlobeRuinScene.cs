/*
 * Shows a one-time tutorial about returning to Horizon Ruin by Xio Globe once the home level is
 * unlocked. The tutorial stays up until the player passes the detector's x, and then the story is
 * recorded. The debug flag bypasses both profile checks.
 */
using UnityEngine;
using System.Collections;

using SoManyMe;

public class GlobeRuinScene : ChatScene
{
	public bool debug = false;
	public Transform detector;
	
	override public IEnumerator StepPlay ()
	{
		if (!debug)
		{
			if (Preference.profile.HasEarnStory(SoManyMe.Story.GLOBE_RUIN))
			{
				yield break;
			}
			
			if (!Preference.profile.HasUnlockedLevel(SoManyMe.Level.LVL_HOME))
			{
				yield break;
			}
		}
		
		GUIBooth gui = World.current.gui;
		
		float threshold = detector.position.x;
		
		gui.ShowTutorial(Localized.Text("You can now go back to [cyan]Horizon Ruin[-] at any time by using [orange]Xio Globe[-]."));
		
		// Polls once per second; while there is no player, it simply keeps waiting.
		while (true)
		{
			Agent player = World.current.player;
			
			if (player != null)
			{
				if (player.body.position.x > threshold)
				{
					break;
				}
			}
			
			yield return new WaitForSeconds(1.0f);
		}
		
		gui.HideTutorial();
		Preference.profile.EarnStory(SoManyMe.Story.GLOBE_RUIN);
		Preference.profile.Commit();
	}
}
