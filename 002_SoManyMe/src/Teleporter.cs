using UnityEngine;
using System.Collections;

public class Teleporter : MonoBehaviour {
  public ButtonTrigger buttonTrigger;
  public Transform spawnPoint;
  public ParticleSystem particle;
  public Animation clip;
  public bool checkpoint = false;

  public SFXSet sound;
  public SFX dupSound;
  public SFX beamSound;

  public int key = 0;
  public Teleporter target = null;

  bool mIsTeleporting;

  void Awake() {
    if (target == null) {
      Debug.LogWarning("teleporter:missing target", gameObject);
    }
    buttonTrigger.mOnPressButton = OnPressButton;
  }

  public void OnPressButton() {
    if (mIsTeleporting) { return; }
    StopAllCoroutines();
    SetTeleporting(true);
    StartCoroutine(StepTeleport());
  }

  public void SetTeleporting(bool value) {
    mIsTeleporting = value;
    target.mIsTeleporting = value;
  }

  public void RunAnimation() {
    particle.Play();
    clip.CrossFade("shoot");
    clip.CrossFadeQueued("idle");
  }

  public IEnumerator StepTeleport() {
    Fargo fargo = World.current.fargo;
    fargo.StartManualControl();
    fargo.WalkTo(spawnPoint.position.x);
    sound.Play(beamSound);

    RunAnimation();
    target.RunAnimation();

    yield return new WaitForSeconds(1.0f);
    IKey key = fargo.ReleaseKey();
    fargo.StopManualControl();

    if (checkpoint) {
      World.current.SaveCheckpoint(spawnPoint.position);
    }

    World.current.DespawnFargoFamily();
    fargo = (Fargo)World.current.SpawnFargoFamily(target.spawnPoint.position);
    if (key != null) {
      key.SetPosition(fargo.origin);
      fargo.OnPassKey(key);
    }

    target.sound.Play(dupSound);
    if (target.checkpoint) {
      World.current.SaveCheckpoint(target.spawnPoint.position);
    }

    SetTeleporting(false);
    sound.RemoveAllSources(1.0f);
    target.sound.RemoveAllSources(1.0f);
  }

#if UNITY_EDITOR
  void OnDrawGizmos() {
    if (target == null) {
      Color warningColor = Color.red;
      warningColor.a = 0.5f;
      Gizmos.color = warningColor;
      Gizmos.DrawCube(transform.position + 1.5f * Vector3.up, new Vector3(5.0f, 3.5f, 0.0f));
    }
  }

  void OnDrawGizmosSelected() {
    if (spawnPoint != null) {
      Gizmos.DrawIcon(spawnPoint.position, "you-are-here");
    }

    if (target != null) {
      float y = Mathf.Min(transform.position.y, target.transform.position.y) - 1.5f;
      Gizmos.color = Color.red;
      Vector3 p0 = transform.position;
      Vector3 p1 = target.transform.position;
      p0.y = y;
      p1.y = y;
      Gizmos.DrawLine(transform.position, p0);
      Gizmos.DrawLine(p0, p1);
      Gizmos.DrawLine(p1, target.transform.position);
    }
  }
#endif

}
