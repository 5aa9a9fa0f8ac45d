/*
 * Teaches stone transform and recall at a gap in three stages tracked by mState: a dialogue with
 * the ASIMOV character, a scripted demo using CastStone and CallbackLastStoneToFargo, and a player
 * turn that shows tutorial text until the player passes afterCliff and no stones remain. StepPlay
 * starts the demo when its dialogue ends, and the demo starts the player turn. The scene registers
 * as resettable; OnResetLevel during the demo jumps to the player turn through OnSkipScene.
 * OnSkipScene sets hasSkip, which drops the demo's closing line, and restarts the stage that
 * mState names. TRANSFORM and RECALL are saved only at the end of the player turn.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SoManyMe;

public class TransformScene : ChatScene, IResettable
{
    public bool debug;
    public Transform afterCliff;
	public Transform focusTarget;
	public Transform focusTarget2;
	public Agent dad;
	public Animation dadClip;
	public SFX		dadAppearSound;
	public SFXSet	sound;
    public FiloVoice filoVoice;
    public AmbientProxy asimovAmbient;
    const int STATE_IDLE = 0;
    const int STATE_TUTORIAL = 1;
    const int STATE_PLAYER_TURN = 2;

    /// <summary>
    /// Starts idle; StepPlay sets TUTORIAL, and the demo end, StepPlayerTurn and OnResetLevel set
    /// PLAYER_TURN. OnResetLevel acts only in TUTORIAL.
    /// </summary>
    int mState = STATE_IDLE;
    /// <summary>
    /// Set by the first skip and never cleared, so every later demo run skips the closing line.
    /// </summary>
    bool hasSkip = false;


    public override IEnumerator StepPlay()
    {
        // Exits only when both stories are earned; with just one of them the whole scene plays
        // again.
        if (!debug && Preference.profile.HasEarnStory(Story.TRANSFORM) && Preference.profile.HasEarnStory(Story.RECALL)) yield break;

        mState = STATE_TUTORIAL;
        // Registration and the checkpoint come before any dialogue, so OnResetLevel and the
        // checkpoint are in place for the whole scene.
        World.current.AddResettable(this);
        World.current.SaveCheckpoint(new Vector3(124.5f, 3), Family.FARGO);

        Camcorder camera = World.camera;
        ChatBooth chat = World.current.chat;

        yield return chat.BeginScene(null);

        Fargo filo = World.current.FindFargo(SoManyMe.Character.FILO);
        World.current.ChangeFargoLeader(filo);

        ChatCharacter filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, ChatAnchor.BottomLeft);
        camera.FlyTo(focusTarget, 1f);
        filo.StartManualControl();
        World.current.CallbackAllStones();

        yield return filo.WalkTo(115);

        sound.Play(dadAppearSound);
        sound.RemoveAllSources(3);
        SMMTools.SetActive(dad.gameObject, true);
        dadClip.Play("appear");
        dadClip.CrossFadeQueued("idle");
        asimovAmbient.Play();
        filo.FaceRight();
        World.current.SpawnEmoticon(Family.EMOTICON_PANIC, filo);
        yield return filo.JumpBackTo(new Vector3(112f, 5.5f, 0));
        filo.FaceRight();
        World.current.PlayVoice(filoVoice.surprised);

        ChatCharacter dadChat = chat.SpawnChatCharacter(Character.ASIMOV, ChatAnchor.BottomRight);
        yield return dadChat.Say(Localized.Text("STOOOOP!!!!"));

        yield return filoChat.Say(Localized.Text("Ack!"));
        dadChat.HideCharacter();

        yield return filoChat.Say(Localized.Text("You've got to stop just showing up like that!"), filoVoice.regret);
        filoChat.HideCharacter();
        
        yield return dadChat.Say(Localized.Text("I came to warn you that you about this gap. You'll never get across Not unless you---"));

        yield return dadChat.Say(Localized.Text("Ah! Excellent!\nI see you've already found one of the [green]Ark Seeds[-]."));
        dadChat.HideCharacter();
        Fargo me = World.current.FindFargo(SoManyMe.Character.ME_TOO);
        me.StartManualControl();
        yield return me.WalkTo(114);
        me.FaceLeft();

        ChatCharacter meChat = chat.SpawnChatCharacter(SoManyMe.Character.ME_TOO, ChatAnchor.BottomRight);
        World.current.SpawnEmoticon(Family.EMOTICON_ASK, me);
        yield return meChat.Say(Localized.Text("You know this guy?!"), filoVoice.curious2);
        yield return filoChat.Say(Localized.Text("Yes, I mean, Sort of."), filoVoice.regret2);
        meChat.HideCharacter();
        filoChat.HideCharacter();
        me.FaceRight();

        filo.FaceRight();
        yield return dadChat.Say(Localized.Text("You see, when you jumped\ninto the [green]Fountain of Life[-], .."));
        filoChat.HideCharacter();

        yield return dadChat.Say(Localized.Text(".. it harnessed your essence and created Ark Seeds throughout the land of [red]Xio[-]."));
        dadChat.HideCharacter();

        me.FaceLeft();
        World.current.SpawnEmoticon(Family.EMOTICON_ME, filo);
        yield return filoChat.Say(Localized.Text("You mean there are more of them?! And they're all [orange]ME!!![-]"), filoVoice.surprised2);

        yield return filoChat.Say(Localized.Text("Wonderful. Just wonderful."), filoVoice.angry);
        filoChat.HideCharacter();
        me.FaceRight();

        yield return dadChat.Say(Localized.Text("Yes, it is wonderful, isn't it!\nYou see, you can cross otherwise impassable gaps .."));
        yield return dadChat.Say(Localized.Text(".. by having your other [orange]ME[-] turn to [purple]stone[-] so that you can hop across."));
        yield return dadChat.Say(Localized.Text("And with multiple Me you can---"));
        dadChat.HideCharacter();

        me.FaceLeft();
        yield return filoChat.Say(Localized.Text("Yeah, yeah. I see where this is going."), filoVoice.hello);
        yield return filoChat.Say(Localized.Text("[purple]Stone[-], huh?\nMeToo, let's see what\nyou're made of!"));

		camera.FlyTo(focusTarget2, 1);
		yield return chat.EndScene();

		GamePad.StartCutScene();
		// StartCutScene is called here and again at the top of StepTransformTutorial, since the
		// demo also runs on its own after a skip.
		yield return filo.WalkTo(me.transform.position.x);

        StartCoroutine(StepTransformTutorial());
        yield break;
    }

    IEnumerator StepTransformTutorial()
    {
    	World.current.RestoreFargoControls();
    	World.current.CallbackAllStones();

		GamePad.StartCutScene();

		// One frame passes after controls are restored before World.current.fargo is read.
		yield return null;

        Fargo player = World.current.fargo;

        player.StartManualControl();
        yield return player.WalkTo(115);
        yield return new WaitForSeconds(0.4f);
        player.StopManualControl();

		Fargo filo = World.current.FindFargo(Character.FILO);
        World.current.ChangeFargoLeader(filo);

        filo.StartManualControl();
        filo.JumpTo(new Vector3(120, 3.5f));

        // JumpTo is not awaited; the loop polls until Filo's y is at or below the 3.5 target, with
        // no timeout.
        while(filo.body.position.y > 3.5f)
            yield return null;

        filo.StopManualControl();

        World.current.CastStone();

		// Read again after CastStone instead of reusing player, so it is whatever
		// World.current.fargo is at that moment.
		Fargo friend = World.current.fargo;

		friend.WalkTo(120);
		yield return new WaitForSeconds(0.3f);
        friend.StartManualControl();

        yield return friend.JumpTo(new Vector3(124.5f, 3.5f, 0));

    	// A skip before the dad was activated leaves it inactive, so the fade and scale reset are
    	// skipped.
    	if(SMMTools.GetActive(dad.gameObject))
    	{
	    	dadClip.Play("fade");
	    	yield return new WaitForSeconds(0.15f);
	        dad.body.localScale = Vector3.one;
	        yield return new WaitForSeconds(0.15f);
        }
        
        World.current.CallbackLastStoneToFargo();
        friend.StopManualControl();

        mState = STATE_PLAYER_TURN;

        // Any earlier skip or reset drops this closing line and goes straight to cleanup.
        if(!hasSkip)
        {
	        ChatBooth chat = World.current.chat;

	        yield return chat.BeginScene(null);
	        ChatCharacter dadChat = chat.SpawnChatCharacter(Character.ASIMOV, ChatAnchor.BottomLeft);
	        yield return dadChat.Say(Localized.Text("Kids these days..."));
	        yield return dadChat.HideCharacter();

	        yield return chat.EndScene();
	    }

        dadClip.CrossFade("disappear");
        asimovAmbient.FadeOut();
        GamePad.EndCutScene();
        World.current.RestoreFargoControls();
        World.camera.Resume();

        StartCoroutine(StepPlayerTurn());
        yield break;
    }

    IEnumerator StepPlayerTurn()
    {
    	mState = STATE_PLAYER_TURN;

    	// The clone hint shown first; the loop below swaps between it and the recall hint.
    	string cloneText = Localized.Text("While in mid-air, press [button:clone] to [cyan]transfrom[-] a single [green]ME[-]\ninto a stone block that Filo can latch onto.");

    	string callbackText=null;
	    byte controllerFamily = GamePad.GetControllerFamily();

	    // Keyboard players get the down-key recall hint; any other controller family gets the
	    // trigger-button hint.
	    switch (controllerFamily)
	    {
			case GamePad.CONTROLLER_KEYBOARD:
				callbackText = Localized.Text("Press [key:down] to [orange]recall[-] transformed Me back to Filo's side.");
				break;
	    
			default:
		        callbackText = Localized.Text("Press [button:lt] or [button:rt] to [orange]recall[-] transformed Me back to Filo's side.");
		        break;
		}

        GUIBooth gui = World.current.gui;
        gui.ShowTutorial(cloneText);
        bool showCallback = false;

        // Crossing afterCliff's x ends the hint loop below.
        float threshold = afterCliff.position.x;

        // Checked each frame while a player exists: with no stones, the clone hint comes back if
        // the recall hint is showing; with stones and x below 155.5, the recall hint is shown.
        // showCallback makes each swap happen once per change, followed by a 0.8 s pause; for
        // example, a stone cast at x 130 shows the recall hint and pauses.
        while(true)
        {
        	Agent player = World.current.player;

        	if(player != null)
        	{
				float x = player.body.position.x;

				if (x > threshold)
					break;

				int totalStones = World.current.mStones.Count;

				if (totalStones <= 0)
				{
		        	if (showCallback) {
						gui.ShowTutorial(cloneText);
				        showCallback = false;
				        yield return new WaitForSeconds(0.8f);
				    }
		        }
		        else if (x < 155.5f || (x<127f && x>122f) )
		        {
		        	if (!showCallback) {
		        		gui.ShowTutorial(callbackText);
				        showCallback = true;
				        yield return new WaitForSeconds(0.8f);
				    }
		        }
			}

			yield return null;
    	}

		// After crossing, the recall hint is shown if it is not already up.
		if (!showCallback) {
			gui.ShowTutorial(callbackText);
	        showCallback = true;
	        yield return new WaitForSeconds(0.8f);
        }

        while(World.current.mStones.Count > 0) yield return null;

        // Reached only once the stone count is zero, after the player has crossed.
        gui.HideTutorial();

        Preference.profile.EarnStory(Story.TRANSFORM);
        Preference.profile.EarnStory(Story.RECALL);
        Preference.profile.Commit();

        yield break;

    }

    /// <summary>
    /// A skip during the dialogue or the demo restarts the demo; a skip during the player turn
    /// restarts that turn and its hints.
    /// </summary>
    public override void OnSkipScene()
    {
        StopAllCoroutines();
        base.OnSkipScene();
        GamePad.EndCutScene();
        World.current.RestoreFargoControls();
        World.camera.Resume();
        asimovAmbient.FadeOut();

        hasSkip = true;

        if(mState == STATE_PLAYER_TURN)
        	StartCoroutine(StepPlayerTurn());
        else
        	StartCoroutine(StepTransformTutorial());
    }

    public void OnResetLevel()
    {
        // Ignored outside the demo; setting PLAYER_TURN first makes OnSkipScene start
        // StepPlayerTurn instead of replaying the demo.
        if (mState != STATE_TUTORIAL) return;

        mState = STATE_PLAYER_TURN;

        OnSkipScene();
    }
    
}
