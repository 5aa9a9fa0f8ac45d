/*
 * Plays the cutscene after Duffon is beaten. The camera moves in and the chat scene begins, then
 * the player walks to filoPoint and leadership passes to the FILO character. Filo speaks, jumps to
 * the keycard, shows the VOLCANO_KEY_2 artifact and walks out. The same profile writes then run in
 * StepPlay and in OnSkipScene, so watching or skipping saves identical progress before the home
 * level loads.
 */
using UnityEngine;
using System.Collections;

public class DuffonDefeatScene : ChatScene
{
    public Transform focusTarget;
    public Transform focusTarget2;
    public Transform filoPoint;
    public Transform filoExitPoint;

    public PickupItem2 keycard;
    public FiloVoice filoVoice;

    public override IEnumerator StepPlay()
    {
        ChatBooth chat = World.current.chat;

        World.camera.FlyTo(focusTarget, 2f);
        yield return chat.BeginScene(this);

        Turntable.shared.PlaySong(null);

        // Walk the player character
        Fargo player = World.current.fargo;
        player.StartManualControl();
        yield return player.WalkAndJumpTo(filoPoint.position.x);

        ChatCharacter filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, ChatAnchor.BottomLeft);

        World.camera.FlyTo(focusTarget2, 2f);
        yield return new WaitForSeconds(0.5f);

        player.StopManualControl();

        // Control passes from the player to Filo here, so the jump to the key and the exit walk
        // below are Filo's moves.
        Fargo filo = World.current.FindFargo(SoManyMe.Character.FILO);
        World.current.ChangeFargoLeader(filo);

        filo.StartManualControl();

        yield return filoChat.Say(Localized.Text("Whoa! that must be some kind of a key that I will need in the future for sure!"), filoVoice.happy);
        filoChat.HideCharacter();

        yield return filo.JumpTo(keycard.body.position);
        World.current.gui.ShowArtifact(SoManyMe.Artifact.VOLCANO_KEY_2);
        yield return new WaitForSeconds(0.2f);

        yield return filoChat.Say(Localized.Text("I knew it!"));
        filoChat.HideCharacter();

        yield return filo.WalkAndJumpTo(filoExitPoint.position.x);
        yield return new WaitForSeconds(0.5f);

		// Progress is saved and committed before LoadLevel, so leaving the level cannot drop it.
		SoManyMe.Preference.profile.SetArtifactStatus(SoManyMe.Artifact.VOLCANO_KEY_2, SoManyMe.Artifact.IN_INVENTORY);
        SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.DEFEAT_DUFFON);
        SoManyMe.Preference.profile.ReportCompletionAchievementScore();
        SoManyMe.Preference.profile.Commit();

        World.current.LoadLevel("home");
        yield return chat.EndScene();
    }

    public override void OnSkipScene()
    {
        // Halts coroutines started on this component, so an unfinished playback does not keep
        // running and save or load a second time.
        StopAllCoroutines();
		SoManyMe.Preference.profile.SetArtifactStatus(SoManyMe.Artifact.VOLCANO_KEY_2, SoManyMe.Artifact.IN_INVENTORY);
        SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.DEFEAT_DUFFON);
        SoManyMe.Preference.profile.ReportCompletionAchievementScore();
        SoManyMe.Preference.profile.Commit();
        World.current.LoadLevel("home");
    }
}
