/*
 * Runs the warp out of a level through this gate. The first press of the linked button starts
 * StepWarp, which opens a cutscene, takes the camera, opens the gate, flies the player's agents
 * into the target point and loads levelName one second later; it stops early only when Fargo
 * carries the key with code 11. mHasPress blocks repeat presses and is cleared only on that early
 * exit. Warp starts the same sequence for other callers without checking mHasPress.
 */
using UnityEngine;
using System.Collections;

public class RainbowGate : MonoBehaviour {

  public ButtonTrigger button;
  public ParticleSystem particle;
  public ParticleSystem vortex;
  public Transform keyHolder;

  bool mHasPress = false;
  public Transform body;
  public Transform target;
  public Animation clip;

  public SFX doorOpenSound;
  public SFX drainLongSound;
  public SFX drainShortSound;
  public SFXSet sound;

  void Awake() {
    button.mOnPressButton = OnPressButton;
  }

  void OnPressButton() {
    if (mHasPress) return;
    mHasPress = true;
    StartCoroutine(StepWarp());
  }

  public float rotateSpeed = 200.0f;
  public string levelName = "home";

  public Coroutine Warp() {
    return StartCoroutine(StepWarp());
  }

  public IEnumerator StepFlyIn(Agent agent) {
    sound.Play(drainShortSound);
    if (agent.collider != null) {
      agent.collider.enabled = false;
    }
    agent.StartManualControl();
    agent.cockpit.message = Agent.MESSAGE_FREEZE;


    Vector3 pos = agent.body.position;
    float px = body.position.x;
    float sx = body.localScale.x;
    Quaternion rot = Quaternion.identity;

    float rs = rotateSpeed;
    // Half the time the spin runs clockwise, half counter-clockwise.
    if (Random.value < 0.5f) { rs = -rs; }

    Vector3 start = agent.body.position;
    Vector3 finish = target.position;
    float timer = 0.0f;
    for (;;) {
      float dt = Time.deltaTime;
      timer += dt;

      // Progress reaches 1 after one second; the loop has no exit, so the agent then stays on the
      // target, still spinning, until the coroutine is stopped.
      float progress = Mathf.Clamp01(timer / 1.0f);
      pos = Vector3.Lerp(start, finish, progress);
      // Example: with a gate body x scale of 0.5 and progress 0.5, the agent's scale is (0.75,
      // 0.5, 1).
      agent.body.localScale = new Vector3(1.0f - progress * sx, 1.0f - progress, 1.0f);
      agent.body.position = pos;
      // rs is in degrees per second, so each frame adds a turn of rs times the frame time.
      rot = Quaternion.Euler(0.0f, 0.0f, rs * dt) * rot;
      agent.body.rotation = rot;
      yield return null;
    }
  }

  public IEnumerator TeleportPlayerIn() {
    if (World.current.player == World.current.dragola) {
      StartCoroutine(StepFlyIn(World.current.dragola));
    } else {
      int i = 0;
      // Each Fargo starts flying 0.3 seconds after the one before, so a fourth starts at about 0.9
      // seconds, just before StepWarp loads the level at 1.0.
      while (i < World.current.mFargos.Count) {
        StartCoroutine(StepFlyIn(World.current.mFargos[i]));
        yield return new WaitForSeconds(0.3f);
        ++i;
      }
    }
  }

  public void OpenGate() {
    clip.CrossFade("LV0_home_rainbow_gate_opening");
    clip.CrossFadeQueued("LV0_home_rainbow_gate_openned");
    vortex.Play(true);
    sound.Play(doorOpenSound);
  }

  public void CloseGate() {
    clip.Play("LV0_home_rainbow_gate_closing");
    clip.CrossFadeQueued("LV0_home_rainbow_gate_closed");
    vortex.Stop(true);
  }

  IEnumerator StepWarp() {
    var fargo = World.current.fargo;
    if (fargo != null) {
      if (fargo.key != null) {
        // With this key held the warp stops before the cutscene starts and before opening
        // the gate.
        if (fargo.key.keyCode == 11) {
          mHasPress = false;
          yield break;
        }
      }
    }

    GamePad.StartCutScene();
    World.camera.BeginControlCamera();

    audio.Play();
    OpenGate();
    StartCoroutine(TeleportPlayerIn());
    yield return new WaitForSeconds(1.0f);
    World.current.LoadLevel(levelName);
  }
}
