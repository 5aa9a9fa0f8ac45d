/*
 * Shows the Jellophant tutorial until detector.value turns true, then earns the TANK story so the
 * tutorial appears once; debug shows it even when the story is earned.
 */
using System.Collections;
using UnityEngine;

public class TankScene : ChatScene
{
	public bool debug = false;
	public Detector detector;
	
	public override IEnumerator StepPlay()
	{
		if (!debug && SoManyMe.Preference.profile.HasEarnStory(SoManyMe.Story.TANK))
		{
			yield break;
		}
		
		Agent player = World.current.player;
		ChatBooth chat = World.current.chat;
		GUIBooth gui = World.current.gui;
		
		gui.ShowTutorial(Localized.Text("The [green]Jellophant[-] can walk on spike and immune to all weapons.\nPress [button:clone] to fire the cannon and [button:jump] to change target."));
		
		// Polled every frame with no timeout; the tutorial stays on screen until the detector
		// trips.
		while (!detector.value)
		{
			yield return null;
		}
		
		gui.HideTutorial();
		
		SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.TANK);
		SoManyMe.Preference.profile.Commit();
	}
}
