/*
 * Handles a warp gate at the end of a level. A single accepted button press starts a cut scene
 * with sound and particles. It then launches two parallel coroutines: one flies the player or
 * every Fargo upward, the other shows an optional summary and then loads `levelName`.
 */
using UnityEngine;
using System.Collections;

using SoManyMe;

public class WarpGate : MonoBehaviour
{    
    public string levelName = "#next";
    public float flySpeed = 10;
    public float rotateSpeed = 200;
    public ButtonTrigger buttonTrigger;
    public ParticleSystem particle;
    bool mHasPress;
    
    public Transform body;
    public SFXSet sound;
    public SFX warpSound;

    void Awake()
    {
        buttonTrigger.mOnPressButton = OnPressButton;
    }

    void OnPressButton()
    {
        // Only the first press counts; nothing clears `mHasPress`, so the warp cannot be started
        // twice.
        if (mHasPress) return;
        mHasPress = true;
        StartCoroutine(StepWarp());
    }

    IEnumerator StepFlyUp(Agent agent)
    {
        if (agent.collider != null) agent.collider.enabled = false;
        agent.StartManualControl();

        Vector3 p = agent.body.position;
        float x = body.position.x;
        Quaternion r = Quaternion.identity;
        float rs = rotateSpeed;
        if (Random.value < 0.5f) rs *= -1;
        for (;;)
        {
            float dt = Time.deltaTime;
            // Each frame x eases toward the gate's x at a rate of 10 per second while y climbs
            // `flySpeed` units per second. The loop never exits, so the agent keeps rising until
            // the level changes.
            p.x = Mathf.Lerp(p.x, x, 10*dt);
            p.y += flySpeed*dt;
            agent.body.position = p;
            r = Quaternion.Euler(0, 0, rs * dt) * r;
            agent.body.rotation = r;
            yield return null; // StepFlyUp
        }
    }
    
    IEnumerator TeleportPlayerUp()
    {
        int playerFamily = World.current.player.family;
        if (playerFamily == Family.FARGO)
        {
            // A Fargo player sends all Fargos up, 0.3 seconds apart; any other player flies alone.
            for (int i=0; i < World.current.mFargos.Count; ++i)
            {
                StartCoroutine(StepFlyUp(World.current.mFargos[i]));
                yield return new WaitForSeconds(0.3f);
            }
        }
        else
        {
            StartCoroutine(StepFlyUp(World.current.player));
            
            if (playerFamily == Family.DRAGOLA)
            {
                // The profile is committed only when `ReportAchievement` returns true.
                if (Preference.profile.ReportAchievement(Achievement.FLYING_DRAGOLA))
                {
                    Preference.profile.Commit();
                }
            }
        }
    }

    IEnumerator StepWarp()
    {
        GamePad.StartCutScene();
        World.camera.BeginControlCamera();
        sound.Play(warpSound);
        particle.Play();
        
        // The summary and the fly-up run at the same time, so agents are rising while the summary
        // booth is shown.
        StartCoroutine(StepSummary());
        
        // Teleport. 
        StartCoroutine(TeleportPlayerUp());
        yield return null;
    }

    IEnumerator StepSummary()
    {
        if (GamePad.IsOuya())
        {
            OuyaBridge.RequestReceiptIfRequired();
        }
        
        int levelKey = World.current.levelKey;
        // The summary is waited on only for levels where `Level.ShowSummaryBooth` says so; the
        // load always comes one second later.
        if (Level.ShowSummaryBooth(levelKey)) 
            yield return World.current.summary.ShowSummary();
        
        yield return new WaitForSeconds(1);
        
        sound.RemoveAllSources();
        World.current.LoadLevel(levelName);
    }
}
