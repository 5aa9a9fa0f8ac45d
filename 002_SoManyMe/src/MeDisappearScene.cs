/*
 * Plays the sequence in which an Animation clip carries Filo's body past an opened tunnel gate,
 * then Filo calls out to the others, and the ME_DISAPPEAR story is saved. StepPlay parents Filo's
 * body to filoClipHolder with a zeroed local transform and freezes its agent messages so the clip
 * moves it. When the clip stops, it closes the gate, unparents the body, sets z to 0 and restores
 * normal messages. SpinOutSoundRoutine times three sounds against the clip, and OnSkipScene does
 * the same unparenting and story save before closing the gate.
 */
using UnityEngine;
using System.Collections;
using SoManyMe;

public class MeDisappearScene : ChatScene
{
	public bool debug;
	public Transform	focus1;
	public Transform	focus2;
	public Transform	focus3;
	public Transform	walkPoint;
	public FiloVoice 	filoVoice;
	public Animation 	clip;
	public Transform	filoClipHolder;
	public TunnelGate 	gate;

	public SFX			spinOutSound;
	public SFX			groundTouchSound;
	public SFX			breakStopSound;
	public SFXSet		sound;

	public override IEnumerator StepPlay()
	{
		ChatBooth chat = World.current.chat;
		Camcorder camera = World.camera;
		
		Fargo filo = World.current.fargo;
		filo.cockpit.message = Agent.MESSAGE_FREEZE;
		filo.body.parent = filoClipHolder;
		filo.body.localPosition = Vector3.zero;
		filo.body.localRotation = Quaternion.identity;
		filo.body.localScale = Vector3.one;

		clip.Stop();
		// Moves the gate's open animation to its last frame before the gate is unlocked and
		// opened.
		gate.clip["open"].time = gate.clip["open"].length;
		gate.UnlockGate();
		gate.OpenGate();

		yield return chat.BeginScene(this);

		// The freeze and reparenting are done again after BeginScene, so Filo is on the holder at
		// the moment the clip starts, whatever changed while BeginScene ran.
		filo.cockpit.message = Agent.MESSAGE_FREEZE;
		filo.body.parent = filoClipHolder;
		filo.body.localPosition = Vector3.zero;
		filo.body.localRotation = Quaternion.identity;
		filo.body.localScale = Vector3.one;

		Agent player = World.current.player;

		clip.Play();
		StartCoroutine(SpinOutSoundRoutine());
		yield return new WaitForSeconds(1f);
		camera.FlyTo(focus1, 3f);
		while (clip.isPlaying) yield return null;

		gate.CloseGate(true);
		filo.body.parent = null;
		Vector3 p = filo.body.position;
		// Only z is reset to 0; x and y keep the place where the clip left Filo.
		p.z = 0;
		filo.body.position = p;
		filo.cockpit.message = Agent.MESSAGE_NORMAL;
		yield return new WaitForSeconds(1f);

		// The leader is chosen by character lookup, which need not be the World.current.fargo the
		// clip moved.
		Fargo filo2 = World.current.FindFargo(SoManyMe.Character.FILO);
		World.current.ChangeFargoLeader(filo2);
		
		ChatCharacter filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, ChatAnchor.BottomLeft);
		yield return filoChat.Say(Localized.Text("Whoa! Let's do that again!"), filoVoice.hello);
		filoChat.HideChatBalloon();
		
		yield return new WaitForSeconds(0.5f);
		filo2.FaceLeft();
		camera.FlyTo(focus2, 3f);

		yield return new WaitForSeconds(0.5f);
		World.current.SpawnEmoticon(Family.EMOTICON_PANIC, filo2, Vector3.up, 1f);
		yield return filoChat.Say(Localized.Text("Guys?"), filoVoice.curious);
		filoChat.HideChatBalloon();

		filo2.FaceRight();
		camera.FlyTo(focus3, 3f);

		yield return new WaitForSeconds(0.5f);
		yield return filoChat.Say(Localized.Text("GUYS?"), filoVoice.curious2);
		yield return filoChat.Say(Localized.Text("It seems like no one have an urge to follow behind me here."));
		yield return filoChat.HideCharacter();

		camera.Resume();
		yield return chat.EndScene();
		Preference.profile.EarnStory(Story.ME_DISAPPEAR);
		Preference.profile.Commit();

		yield break;
	}
	
	IEnumerator SpinOutSoundRoutine()
	{
		sound.Play(spinOutSound);	// spin out sound
		// With these waits the three sounds play at 0, 1.45 and 1.95 seconds after the clip
		// starts.
		yield return new WaitForSeconds(1.45f);
		sound.Play(groundTouchSound);	// ground touch
		yield return new WaitForSeconds(0.5f);
		sound.Play(breakStopSound);	// break to stop
	}

	public override void OnSkipScene() 
	{
		Fargo filo = World.current.fargo;
		filo.body.parent = null;
		Vector3 p = filo.body.position;
		p.z = 0;
		filo.body.position = p;
		filo.cockpit.message = Agent.MESSAGE_NORMAL;
		Preference.profile.EarnStory(Story.ME_DISAPPEAR);
		Preference.profile.Commit();
		gate.CloseGate(false);

		// The running StepPlay is stopped before the base skip handling, control restore and
		// camera resume.
		StopAllCoroutines();
		base.OnSkipScene();
		World.current.RestoreFargoControls();
		World.camera.Resume();
	}
}
