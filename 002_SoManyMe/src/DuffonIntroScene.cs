/*
 * Plays the cutscene in which Filo reaches the sleeping bird, wakes it and watches it fly off,
 * then starts the chase. StepPlay opens the chat scene, makes Filo the leader under manual
 * control, waits for the walk tracked by mFiloIsWalking, plays the short exchange, flies the bird
 * out through two exit points and despawns it, walks Filo off, then restores the camera and
 * controls and starts the chase song and the next scene. OnSkipScene can run at any point and ends
 * the same way, despawning the bird if it is still present and respawning the family at filoPoint.
 */
using UnityEngine;
using System.Collections;

public class DuffonIntroScene : ChatScene
{
    public Song chaseSong;

    public Duffon duffon;

    public Transform focusTarget;

    public Transform filoPoint;

    public Transform duffonExit;
    public Transform duffonExit2;

    public Transform filoExit;

    public float exitTime = 1f;

    public float exitTime2 = 1f;

    public SFXSet sound;

    public DuffonMainScene nextScene;

    bool mFiloIsWalking;

    public SFX duffonSleepingLoop, duffonScream, duffonWakeup;

    public FiloVoice filoVoice;

    Vector3 duffonPoint;

    // ---

    // Use this for initialization
    void Awake()
    {
        // Puts the bird to sleep facing left before the scene plays.
        duffon.Sleep();
        duffon.FaceLeft();
    }

    IEnumerator StepFiloWalk(Fargo filo)
    {
        mFiloIsWalking = true;
        yield return filo.WalkAndJumpTo(filoPoint.position.x);
        mFiloIsWalking = false;
    }

    public override IEnumerator StepPlay()
    {
        ChatBooth chat = World.current.chat;

        yield return chat.BeginScene(this);

        World.camera.FlyTo(focusTarget, 2f);

        Fargo filo = World.current.FindFargo(SoManyMe.Character.FILO);
        World.current.ChangeFargoLeader(filo);

        yield return null;

        filo.StartManualControl();

        // The flag stays true until the walk in StepFiloWalk finishes; the loop below checks it
        // once per frame.
        mFiloIsWalking = true;
        StartCoroutine(StepFiloWalk(filo));

        // Wait for filo.
        sound.Play(duffonSleepingLoop);

        while(mFiloIsWalking) yield return null;

        // The bird wakes only after Filo has reached filoPoint.
        duffon.WakeUp();

        yield return new WaitForSeconds(.4f);

        ChatCharacter filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, ChatAnchor.BottomLeft);

        yield return filoChat.ShowCharacter();
        sound.Play(filoVoice.hello);
        yield return filoChat.Say(Localized.Text("Uh, nice birdie?"));

        filoChat.HideCharacter();

        sound.Play(duffonWakeup);
        duffon.clip.CrossFade("angry");
        Turntable.shared.FadeOut();

        sound.Play(duffonScream);
        yield return new WaitForSeconds(1f);

        filoChat.HideCharacter();

        duffon.clip.CrossFade("idle");

        // Duffon leaves the scene.
        yield return duffon.FlyTo(duffonExit.position, exitTime);
        yield return duffon.FlyTo(duffonExit2.position, exitTime);

        World.current.DespawnAgent(duffon);
        // A null bird tells OnSkipScene it has already been despawned.
        duffon = null;

        // Filo leaves the scene.
        yield return filo.WalkTo(filoExit.position.x);

        yield return chat.EndScene();
        Turntable.shared.PlaySong(chaseSong);
        World.camera.Resume();
        World.current.RestoreFargoControls();

        if(nextScene != null)
        {
            nextScene.Play();
        }

        sound.RemoveAllSources(2f);
    }

    public override void OnSkipScene()
    {
        StopAllCoroutines();
        base.OnSkipScene();

        World.camera.Resume();
        World.current.RestoreFargoControls();

        ChatBooth chat = World.current.chat;
        base.OnSkipScene();
        Turntable.shared.PlaySong(chaseSong);

        if(duffon != null)
        {
            World.current.DespawnAgent(duffon);
            duffon = null;
        }

        // Respawns the family at filoPoint so the characters start the next scene from the same
        // place, however far the skipped cutscene got.
        World.current.DespawnFargoFamily();
        World.current.SpawnFargoFamily(filoPoint.position);

        sound.RemoveAllSources(2f);

        if(nextScene != null)
        {
            nextScene.Play();
        }
    }
}
