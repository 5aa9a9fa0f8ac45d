/*
 * Plays a one-time cutscene with the ghost dad. StepPlay waits until Bridge.shared.isShowingIntro
 * is false, walks the current fargo to just left of focusTarget and opens the chat. The ghost then
 * appears, talks with Filo and disappears. The scene ends by resuming the camera, restoring
 * controls and earning WEIRD; OnSkipScene does the same cleanup but hides the ghost instead of
 * calling Disappear.
 */
using System.Collections;
using UnityEngine;

public class WeirdScene : ChatScene
{
	public bool debug = false;
	public Transform focusTarget;
	public Ghost dad;
	
	public FiloVoice filoVoice;
	
	public override System.Collections.IEnumerator StepPlay()
	{
		if (!debug && SoManyMe.Preference.profile.HasEarnStory(SoManyMe.Story.WEIRD))
		{
			yield break;
		}
		
		ChatBooth chat = World.current.chat;
		
		// The ghost is turned left before any waiting, so it already faces that way when Appear is
		// called.
		dad.FaceLeft();
		
		// Waits one frame before polling the intro flag, then waits each frame until the intro is
		// no longer showing.
		yield return null;
		
		while (Bridge.shared.isShowingIntro)
		{
			yield return null;
		}
		
		// Takes World.current.fargo rather than looking up FILO, puts it under manual control and
		// makes it the leader.
		Fargo filo = World.current.fargo;
		filo.StartManualControl();
		World.current.ChangeFargoLeader(filo);
		// The walk stops 1.5 units left of focusTarget's x.
		yield return filo.WalkTo(focusTarget.position.x - 1.5f);

		Camcorder camera = World.camera;
		
		// The chat opens only after the walk has finished.
		yield return chat.BeginScene(this);
		
		camera.FlyTo(focusTarget, 2.0f);
		yield return new WaitForSeconds(0.5f);

		dad.Appear();
		
		yield return new WaitForSeconds(1.0f);
		
		ChatCharacter filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, ChatAnchor.BottomLeft);
		yield return filoChat.Say(Localized.Text("What is it this time?"), filoVoice.hello);
		
		ChatCharacter dadChat = chat.SpawnChatCharacter(SoManyMe.Character.ASIMOV, ChatAnchor.BottomRight);
		yield return dadChat.Say(Localized.Text("..................."));
		
		// Filo's portrait is hidden without waiting, while the ghost's next line begins.
		filoChat.HideCharacter();
		yield return dadChat.Say(Localized.Text("Filo! What do you want?"));
		dadChat.HideCharacter();

		yield return filoChat.Say(Localized.Text("Uh--you came to me, remember.")); 
		yield return filoChat.Say(Localized.Text("Are you okay?"), filoVoice.curious);
		
		filoChat.HideCharacter();
		yield return dadChat.Say(Localized.Text("I feel... I feel... tired. I think I need a rest."));
		yield return dadChat.Say(Localized.Text("Goodbye, Filo."));
		
		dadChat.HideCharacter();
		// The ghost leaves with Disappear before Filo's closing lines.
		dad.Disappear();
		
		yield return filoChat.Say(Localized.Text("That was odd."), filoVoice.regret);
		yield return filoChat.Say(Localized.Text("And the Me have disappeared again!"));
		yield return filoChat.Say(Localized.Text("My adventurer instinct tells me something weird's going on here."));
		yield return filoChat.HideCharacter();
		
		camera.Resume();
		
		yield return chat.EndScene();
		
		World.current.RestoreFargoControls();
		
		SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.WEIRD);
		SoManyMe.Preference.profile.Commit();
	}
	
	public override void OnSkipScene()
	{
		StopAllCoroutines();
		base.OnSkipScene();

		World.camera.Resume();
		World.current.chat.EndScene();
		
		// Calls Hide where StepPlay used Disappear.
		dad.Hide();
		
		World.current.RestoreFargoControls();
		
		SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.WEIRD);
		SoManyMe.Preference.profile.Commit();
	}
	

}
