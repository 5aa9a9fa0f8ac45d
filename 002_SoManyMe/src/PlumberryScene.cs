/*
 * Introduces the Plumberry mechanic once. In a chat cutscene Filo takes the lead, and Brainy, plus
 * Sturdy if present, explain that a Fume-Bloom can be fed a Plumberry. Finishing and skipping both
 * hand off to StepPlumberryChat, which restores controls and shows the tutorial until the flower
 * has fruit. Only then does it earn and commit the PLUMBERRY story. If the fruit is never fed, the
 * story stays unearned and the check at the top lets the scene play again.
 */
using UnityEngine;
using System.Collections;
using SoManyMe;

public class PlumberryScene : ChatScene
{
	public	bool		debug;
	public	ShadyPlant	flower;
	public	FiloVoice	filoVoice;
	public	SturdyVoice	sturdyVoice;
	public	BrainyVoice	brainyVoice;

	public override IEnumerator StepPlay()
	{
		if (debug == false && Preference.profile.HasEarnStory(Story.PLUMBERRY))
		{
			yield break;
		}
		ChatBooth chat = World.current.chat;

		yield return chat.BeginScene(this);
		yield return new WaitForSeconds(0.5f);
		Fargo filo = World.current.FindFargo(SoManyMe.Character.FILO);
		// The key held by the current leader is released before the leader changes and is passed
		// to Filo, so switching leaders keeps it. When there is no key, nothing is passed.
		IKey key = World.current.fargo.ReleaseKey();
		World.current.ChangeFargoLeader(filo);
		if (key != null)
		{
			filo.OnPassKey(key);
		}

		ChatCharacter filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, ChatAnchor.BottomLeft);
		yield return filoChat.Say(Localized.Text("Ah crud! It's another one of those [red]Fume-Blooms[-]. And I don't see a way around it this time."), filoVoice.regret);
		filoChat.HideCharacter();

		ChatCharacter brainyChat = chat.SpawnChatCharacter(SoManyMe.Character.BRAINY_ME, ChatAnchor.BottomRight);
		yield return brainyChat.Say(Localized.Text("Actually, I've been doing some research and it turns out that [red]Fume-Blooms[-] have a natural affinity for [purple]Plumberries[-]."), brainyVoice.surprised);
		yield return brainyChat.Say(Localized.Text("If we can find a [purple]Plumberry[-] and feed it to the [red]Fume-Bloom[-] we should be able to get past."));
		Fargo sturdy = World.current.FindFargo(SoManyMe.Character.STURDY_ME);
		if (sturdy)
		{
			brainyChat.HideCharacter();
			sturdy.StartManualControl();
			yield return sturdy.WalkTo(filo.body.position.x + 2f);
			sturdy.FaceLeft();
			sturdy.Jump();
			ChatCharacter sturdyChat = chat.SpawnChatCharacter(SoManyMe.Character.STURDY_ME, ChatAnchor.BottomLeft);
			yield return sturdyChat.Say(Localized.Text("I think I saw one over there. It's small and round. Can't miss it."), sturdyVoice.ooh);
			sturdyChat.HideCharacter();
			// Not awaited, so Sturdy walks back to Filo during the 0.8 s pause.
			sturdy.WalkTo(filo.transform.position.x);
			yield return new WaitForSeconds(0.8f);
		}
		World.camera.Resume();
		yield return chat.EndScene();

		StartCoroutine(StepPlumberryChat());
	}

	IEnumerator StepPlumberryChat()
	{
		World.current.RestoreFargoControls();
		GUIBooth gui = World.current.gui;

		string text = "[red]Fume-Blooms[-] love [cyan]Plumberries[-]. Try feeding them this succulent fruit!";

		gui.ShowTutorial(Localized.Text(text));

		while (flower.HasFruit() == false)
		{
			yield return null;
		}
		gui.HideTutorial();

		Preference.profile.EarnStory(Story.PLUMBERRY);
		Preference.profile.Commit();
	}

	public override void OnSkipScene()
	{
		StopAllCoroutines();

		base.OnSkipScene();
		World.current.RestoreFargoControls();
		World.camera.Resume();
		StartCoroutine(StepPlumberryChat());
	}
}
