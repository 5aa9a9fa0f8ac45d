/*
 * Runs a tunnel gate that a button opens and that warps the player to another level. A press is
 * accepted once. If a required story flag is missing it plays a short refusal scene and allows
 * another press. Otherwise `StepWarp` places a held key, plays sounds and opens the gate. It then
 * flies the player's agents into the target and loads a level chosen by `gateCode` and the
 * profile's story progress. `OpenGate`/`CloseGate` play the same `open` clip forwards or
 * backwards, and `UnlockGate`/`LockGate` toggle the collider and unlock effects.
 */
using UnityEngine;
using System.Collections;

using SoManyMe;

public class TunnelGate : MonoBehaviour
{
    public float rotateSpeed = 200;
    public ButtonTrigger button;
    public int gateCode;

    AnimationState mOpenClip;
    public ParticleSystem particle;
    public Transform keyHolder;
    bool mHasPress;

    public Transform body;
    public Transform target; // Fly to
    public Animation clip;
    bool mOpened = false;
    
    public GameObject unlockPlane;
    public ParticleSystem unlockParticle;
    public SFXSet sound;
    public SFX warpSound;
    public SFX drainSound;
    public SFX closeSound;

    void Awake()
    {
        button.mOnPressButton = OnPressButton;
        ReloadClip();
    }

    void ReloadClip()
    {
        // The open clip clamps at its ends and starts with negative speed, so the gate begins in
        // its closed pose.
        mOpenClip = clip["open"];
        mOpenClip.wrapMode = WrapMode.ClampForever;
        mOpenClip.speed = -1;
    }

    void OnPressButton()
    {
        // `mHasPress` blocks repeated presses while a sequence is running; only the refusal path
        // clears it again.
        if (mHasPress) return;
        mHasPress = true;
        StartCoroutine(StepPlay());
    }

    IEnumerator StepPlay()
    {
        // Without the first-artifact story the gate refuses: the button is disabled during the
        // scene, then re-enabled with the press flag reset.
        if (!SoManyMe.Preference.profile.HasEarnStory(Story.FIRST_ARTIFACT))
        {
            button.enabled = false;
            GamePad.StartCutScene();
            World.current.player.cockpit.Reset();
            ChatBooth chat = World.current.chat;
            yield return chat.Say(World.current.player.body,
                "This place looks interesting. We better explore it before go back.");
            yield return chat.EndShortScene();
            GamePad.EndCutScene();
            button.enabled = true;
            mHasPress = false;
            yield break;
        }
        yield return StartCoroutine(StepWarp());
    }

    public Coroutine Warp()
    {
        return StartCoroutine(StepWarp());
    }

    IEnumerator StepFlyIn(Agent agent)
    {
        // Disables the agent's collider and takes manual control, then moves it from its start to
        // `target` over one second while shrinking x and y scale to zero.
        if (agent.collider != null) agent.collider.enabled = false;
        agent.StartManualControl();

        Vector3 p = agent.body.position;
        float x = body.position.x;
        Quaternion r = Quaternion.identity;
        float rs = rotateSpeed;
        if (Random.value < 0.5f) rs *= -1;
        
        Vector3 s = agent.body.position;
        Vector3 t = target.position;
        float timer = 0;
        for (;;)
        {
            float dt = Time.deltaTime;
            timer += dt;
            // progress = timer / 1 second, clamped, drives both position and scale. The loop has
            // no exit, so after the first second the agent stays at the target, flattened, and
            // keeps spinning.
            float progress = Mathf.Clamp01(timer/1.0f);
            p = Vector3.Lerp(s, t, progress);
            agent.body.localScale = new Vector3(1- progress, 1- progress, 1);
            agent.body.position = p;
            // `rs` is degrees per second, negated half the time at random; with rotateSpeed 200
            // the agent turns 200 degrees each second.
            r = Quaternion.Euler(0, 0, rs * dt) * r;
            agent.body.rotation = r;
            yield return null; // StepFlyIn
        }
    }
    
    IEnumerator TeleportPlayerIn()
    {
        if (World.current.player == World.current.dragola)
        {
            StartCoroutine(StepFlyIn(World.current.dragola));
        } else {
            // When the player is not Dragola, every Fargo flies in, each one started 0.3 seconds
            // after the previous.
            for (int i=0; i < World.current.mFargos.Count; ++i)
            {
                StartCoroutine(StepFlyIn(World.current.mFargos[i]));
                yield return new WaitForSeconds(0.3f);
            }
        }
    }

    public void OpenGate()
    {
        if (mOpened) return;
        mOpened = true;
        
        // Under ClampForever the clip time can run past either end, so it is clamped before
        // reversing direction; this makes the motion start at once.
        if (mOpenClip.time < 0) mOpenClip.time = 0;
        mOpenClip.speed = 1;
        clip.Play("open");
    }

    public void CloseGate(bool playSound)
    {
        mOpened = false;
            
        if (mOpenClip.time > mOpenClip.length) mOpenClip.time = mOpenClip.length;
        mOpenClip.speed = -1;
        clip.Play("open");
        
        // The close sound is played 0.2 seconds after the clip starts reversing.
        if (playSound) StartCoroutine(PlayCloseSoundRoutine());
    }
    
    IEnumerator PlayCloseSoundRoutine()
    {
        yield return new WaitForSeconds(0.2f);
        sound.Play(closeSound);
    }
    
    public void UnlockGate()
    {
        // Unlocking enables this object's collider and shows the unlock plane and its particles;
        // `LockGate` reverses all three.
        collider.enabled = true;
        SMMTools.SetActive(unlockPlane, true);
        unlockParticle.Play(true);
    }
    
    public void LockGate()
    {
        collider.enabled = false;
        SMMTools.SetActive(unlockPlane, false);
        unlockParticle.Stop(true);
    }

    IEnumerator StepWarp()
    {
        GamePad.StartCutScene();
        World.camera.BeginControlCamera();

        Fargo fargo = World.current.fargo;
        // If the current Fargo holds the key with code 11, the key is released into `keyHolder`
        // with a firework, and the warp waits one second.
        if (fargo != null && fargo.key != null && fargo.key.keyCode == 11)
        {
            IKey key = fargo.ReleaseKey();
            key.PlaceKey(keyHolder);
            World.current.SpawnAgent(Family.FX_FIREWORK, keyHolder.position, Quaternion.identity);
            yield return new WaitForSeconds(1);
        }
        
        Turntable.shared.PlaySound(warpSound);
        Turntable.shared.PlaySound(drainSound);
        
        // Open Gate.

        OpenGate();

        // Teleport. 
        StartCoroutine(TeleportPlayerIn());
        // The teleport coroutine runs in parallel; the level load comes one second after it
        // starts, so staggered Fargos may still be flying.
        yield return new WaitForSeconds(1);

        sound.RemoveAllSources();
        // Gate 1 always loads its level; gates 2 to 5 first load their "-0" level, earning and
        // committing the story flag, and load the "-1" level on later passes. Any other code loads
        // nothing.
        if (gateCode == 1)
        {
            World.current.LoadLevel("level1-1");
        }
        else if (gateCode == 2)
        {
            if (Preference.profile.HasEarnStory(Story.PASS_TUNNEL_2))
            {
                World.current.LoadLevel("level2-1");
            }
            else
            {
                Preference.profile.EarnStory(Story.PASS_TUNNEL_2);
                Preference.profile.Commit();
                World.current.LoadLevel("level2-0");
            }
        }
        else if (gateCode == 3)
        {
            if (Preference.profile.HasEarnStory(Story.PASS_TUNNEL_3))
            {
                World.current.LoadLevel("level3-1");
            }
            else
            {
                Preference.profile.EarnStory(Story.PASS_TUNNEL_3);
                Preference.profile.Commit();
                World.current.LoadLevel("level3-0");
            }
        }
        else if (gateCode == 4)
        {
            if (Preference.profile.HasEarnStory(Story.PASS_TUNNEL_4))
            {
                World.current.LoadLevel("level4-1");
            }
            else
            {
                Preference.profile.EarnStory(Story.PASS_TUNNEL_4);
                Preference.profile.Commit();
                World.current.LoadLevel("level4-0");
            }
        }
        else if (gateCode == 5)
        {
            if (Preference.profile.HasEarnStory(Story.PASS_TUNNEL_5))
            {
                World.current.LoadLevel("level5-1");
            }
            else
            {
                Preference.profile.EarnStory(Story.PASS_TUNNEL_5);
                Preference.profile.Commit();
                World.current.LoadLevel("level5-0");
            }
        }
    }
}
