/*
 * Plays the cutscene where Filo meets the boss. The boss is spawned and walked in on its own
 * coroutine while the chat, camera, music and Filo's walk proceed in parallel. StepPlay waits on
 * the juggernautReady flag before the dialogue and trunk animations begin. At the end, camera and
 * controls are restored and the boss instance is handed to the battle scene. Skipping stops every
 * coroutine and performs the same handoff, so the juggernaut field is the state both paths share.
 */
using System.Collections;
using UnityEngine;

/**
 * Intro scene: Filo meets the Juggernaut Mk.2
 */
public class Juggernaut2IntroScene : ChatScene
{
    /**
     * Character voice
     */
    public FiloVoice filoVoice;
    public Cloud9Voice cloud9Voice;

    /**
     * SFX Container
     */
    public SFXSet sound;

    /**
     * Spawn point of juggernaut
     */
    public Transform juggernautSpawnPoint;    

    /**
     * Stand point of juggernaut
     */
    public Transform juggernautStandPoint;

    /**
     * Where filo should stand after reach
     */
    public Transform filoPoint;

    /**
     * The focus for camera to stay on (should set to floor)
     */
    public Transform focusTarget;

    public Song bossSong;

    /**
     * Sound
     */
    public SFX trunkMoveSound, trunkMoveSound2, tripleTrunkShakeSound, orchestralHitSound;

    /**
     * The boss
     */
    public Juggernaut juggernaut;

    /**
     * Flag to determine when the intro scene is done
     */
    private bool juggernautReady;

    /**
     * Next scene to go
     */
    public JuggernautBattleScene nextScene;

    /**
     * Make sure boss is always despawned
     */
    void Start()
    {
        // Any boss already placed in the scene is removed, so the one spawned by
        // StepSpawnIntroJuggernaut is the only instance.
        if (juggernaut != null)
        {
            World.current.DespawnAgent(juggernaut);
            juggernaut = null;
        }
    }

    /**
     * ready for boss fight
     */
    IEnumerator StepWaveTrunk()
    {
        // Each MoveTrunk is yielded, so the moves play strictly in sequence. The loop alternates
        // between the x=0 and x=1 offsets three times, making six moves, before a last short move
        // and the trunk dismissal.
        yield return juggernaut.MoveTrunk(new Vector3(1, 1.5f, 0), 5f, 0.3f);
        this.sound.Play(this.tripleTrunkShakeSound);
        for (int k = 0; k < 3; k += 1)
        {
            yield return juggernaut.MoveTrunk(new Vector3(0, 1.5f, 0), 5f, 0.2f);
            yield return juggernaut.MoveTrunk(new Vector3(1, 1.5f, 0), 5f, 0.2f);
        }
        yield return juggernaut.MoveTrunk(new Vector3(1, 1.5f, 0), 5f, 0.1f);
        yield return juggernaut.DismissTrunk();
    }

    /**
     * Spawn and walk to stand point
     */
    IEnumerator StepSpawnIntroJuggernaut()
    {
        // The flag is cleared first so StepPlay's polling loop blocks until this new walk
        // finishes. Any earlier instance is despawned so two bosses never coexist.
        juggernautReady = false;
        if (juggernaut != null)
        {
            World.current.DespawnAgent(juggernaut);
            juggernaut = null;
        }
        juggernaut = World.current.SpawnAgent(
            Family.JUGGERNAUT,
            juggernautSpawnPoint.position, 
            Quaternion.identity) as Juggernaut;
        juggernaut.StartManualControl();
        // Colliders stay off for the whole cutscene; JuggernautBattleScene.StepPlay turns them
        // back on with SetCollidersEnable(true).
        juggernaut.SetCollidersEnable(false);
        juggernaut.FaceRight();
        // wait one frame
        yield return null;
        yield return juggernaut.WalkTo(juggernautStandPoint.position.x);
        juggernautReady = true;
    }

    /**
     * Main scene
     */
    public override IEnumerator StepPlay()
    {
        // Initialization
        Camcorder camera = World.camera;
        Turntable.shared.FadeOut();

        // This is started without a yield, so the boss walks in while the chat and camera run.
        // StartCoroutine runs it up to its first yield at once, so juggernaut is assigned before
        // StepPlay continues.
        StartCoroutine(StepSpawnIntroJuggernaut());

        // Start chatting
        ChatBooth chat = World.current.chat;
        yield return chat.BeginScene(this);

        camera.FlyTo(focusTarget, 5f);
        yield return new WaitForSeconds(2.5f);

        Fargo filo = World.current.FindFargo(SoManyMe.Character.FILO);
        World.current.ChangeFargoLeader(filo);
        filo.StartManualControl();
        filo.FaceLeft();
        yield return new WaitForSeconds(0.5f);
        Turntable.shared.PlaySong(bossSong);
        // Example with filoPoint.x = 10: Filo first walks to 12. The second Fargo is then sent to
        // 11.5 without waiting, while Filo continues to 10, which leaves the child just behind
        // him.
        yield return filo.WalkTo(filoPoint.position.x + 2);
        Fargo child = null;
        // mFargos[1] is the second Fargo and is only used when at least two exist; otherwise child
        // stays null.
        if (World.current.mFargos.Count >= 2)
        {
            child = World.current.mFargos[1];
            child.StartManualControl();
            child.WalkTo(filoPoint.position.x + 1.5f);
        }
        yield return filo.WalkTo(filoPoint.position.x);
        // This polls once per frame until StepSpawnIntroJuggernaut reaches its stand point and
        // sets the flag.
        while (!this.juggernautReady)
        {
            yield return null;
        }
        filo.Jump();

        // Chat about what happened on the old juggernaut
        ChatCharacter filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, ChatAnchor.BottomRight);
        yield return filoChat.Say(
            Localized.Text("[purple]YOU[-]! What have you done with the [green]other Me[-]?!"),
            filoVoice.angry);
        filoChat.HideCharacter();
        ChatCharacter juggChat = chat.SpawnChatCharacter(SoManyMe.Character.JUGGERNAUT, ChatAnchor.BottomLeft);
        juggChat.speakerLabel.text = Localized.Text("Juggernaut Captain");
        yield return juggChat.Say(
            Localized.Text("So we meet again, my height-challenged foe."),
            cloud9Voice.explain);
        juggChat.HideChatBalloon();

        // Boss is ready, start scene
        sound.Play(this.trunkMoveSound);
        yield return juggernaut.MoveTrunk(new Vector3(1, 1.5f, 0), 5f, 0.2f);
        yield return juggernaut.MoveTrunk(new Vector3(0, 1.5f, 0), 5f, 0.2f);
        yield return juggernaut.MoveTrunk(new Vector3(1, 1.5f, 0), 5f, 0.2f);

        // Juggernaut challenges Filo
        yield return juggChat.Say(
            Localized.Text("Afraid you can't take me on without your little friends? You should be."),
            cloud9Voice.threaten2);
        yield return juggChat.Say(
            Localized.Text("I've made some upgrades to the [purple]Juggernaut[-] since last we met."));
        juggChat.HideChatBalloon();
        yield return juggernaut.MoveTrunk(new Vector3(1, 1.5f, 0), 5f, 0.2f);
        sound.Play(this.trunkMoveSound2);
        yield return juggernaut.MoveTrunk(new Vector3(0, 1.5f, 0), 5f, 0.2f);
        yield return juggernaut.MoveTrunk(new Vector3(1, 1.5f, 0), 5f, 0.2f);
        yield return juggChat.Say(
            Localized.Text("BEHOLD..."),
            cloud9Voice.halt);
        juggChat.HideChatBalloon();

        // Rising up showdown
        juggernaut.JumpTo(juggernaut.body.position + Vector3.right * 3);
        // JumpTo is not yielded; this short pause lets the jump get under way before the reveal
        // line plays with the orchestral hit.
        yield return new WaitForSeconds(0.3f);
        yield return juggChat.Say(
            Localized.Text("BEHOLD...\n[purple]The Juggernaut Mk.2[-]!"),
            orchestralHitSound);
        juggChat.HideChatBalloon();

        // Ready for battle
        yield return StartCoroutine(StepWaveTrunk());
        yield return new WaitForSeconds(0.5f);

        // Restore camera, fargo and clear state
        juggChat.HideCharacter();
        yield return filoChat.HideCharacter();
        // Unity's object-to-bool conversion is false for null, so this is skipped when only Filo
        // was present.
        if (child)
        {
            // The child returns to Filo's current x before Fargo controls are restored.
            yield return child.WalkTo(filo.transform.position.x);
        }
        camera.Resume();
        yield return chat.EndScene();
        World.camera.Resume();
        World.current.RestoreFargoControls();

        // clean before passing
        if (nextScene != null)
        {
            // Ownership moves to the battle scene and this field is cleared, so this scene keeps
            // no reference to the boss. If the field arrives null, JuggernautBattleScene.StepPlay
            // spawns its own boss at the right corner.
            nextScene.juggernaut = this.juggernaut;
            this.juggernaut = null;
            nextScene.Play();
        }
    }

    /**
     * Overriden to restore at any time
     */
    public override void OnSkipScene()
    {
        // This halts both StepPlay and the spawn walk, so the boss may be handed over mid-walk and
        // still in manual control with colliders off.
        StopAllCoroutines();
        base.OnSkipScene();
        World.camera.Resume();
        World.current.RestoreFargoControls();
        // The boss song is started here because a skip can happen before StepPlay reaches its own
        // PlaySong call.
        Turntable.shared.PlaySong(bossSong);
        // clean before passing
        if (nextScene != null)
        {
            nextScene.juggernaut = this.juggernaut;
            this.juggernaut = null;
            nextScene.Play();
        }
    }
}
