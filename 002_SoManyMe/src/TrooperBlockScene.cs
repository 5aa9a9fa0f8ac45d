/*
 * Shows the SentryBot-beam tutorial until playerDetector.value turns true, then earns TROOPERBLOCK
 * so it appears once; debug ignores the earned flag.
 */
using System.Collections;
using UnityEngine;

public class TrooperBlockScene : ChatScene
{
	public bool debug = false;
	public Detector playerDetector;
	
	public override IEnumerator StepPlay()
	{
		if (!debug && SoManyMe.Preference.profile.HasEarnStory(SoManyMe.Story.TROOPERBLOCK))
		{
			yield break;
		}

		ChatBooth chat = World.current.chat;
		GUIBooth gui = World.current.gui;

		gui.ShowTutorial(Localized.Text("SentryBot's [red]beam[-] is powerful enough to destroy [gray]Stone Block[-]"));
		
		// Polled every frame with no timeout, so the tutorial stays up until the detector trips.
		while (!playerDetector.value)
		{
			yield return null;
		}
		
		gui.HideTutorial();
		
		SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.TROOPERBLOCK);
		SoManyMe.Preference.profile.Commit();
	}
}
