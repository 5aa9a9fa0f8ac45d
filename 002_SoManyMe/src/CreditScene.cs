/*
 * Plays the credits: a white curtain fades out, a separate camera scrolls over the credit content,
 * and the player walks a character carried by a balloon stone that the world camera follows. Start
 * runs the scroll, control and time-scale loops at once and three explosion loops two seconds
 * later. When the scroll reaches top or bottom, the curtain fades back in and the ending level
 * loads.
 */
using UnityEngine;
using System.Collections;

public class CreditScene : MonoBehaviour {

  public Camera creditCamera;
  public Transform creditCameraBody;
  public Transform creditContent;

  private BalloonStone mBalloon;

  public Curtain curtain;
  public Transform bottomEdge;
  public ParticleSystem[] explosions;
  public float scrollSpeed = 1.0f;
  public float balloonSpeed = 1.0f;
  public float fastMultiplier = 10;
  public float top = 130;
  public float bottom = -130;
  private float CREDIT_CONTENT_WIDTH = 7f;

  void Awake() {
    curtain.SetColor(Color.white);
    curtain.SetAlpha(1);
    SMMTools.SetActive(curtain.gameObject, true);
  }

  void OnDestroy() {
    // StepTimeControl changes the global Time.timeScale, which outlives this scene, so it is put
    // back to 1 here.
    Time.timeScale = 1;
  }

  IEnumerator Start() {
    StartCoroutine(StepPlay());
    StartCoroutine(StepFargoControl());
    StartCoroutine(StepTimeControl());
    yield return new WaitForSeconds(2f);
    StartCoroutine(StepPlayExplosions());
    StartCoroutine(StepPlayExplosions());
    StartCoroutine(StepPlayExplosions());
  }

  IEnumerator StepPlayExplosions() {
    while (true) {
      // Three copies of this loop run at once; each fires a random effect every 0.5 to 1.5 seconds
      // and moves bottomEdge to the world camera's position lowered by its size.
      ParticleSystem p = explosions[Random.Range(0, explosions.Length)];
      p.Play(true);
      bottomEdge.position = World.camera.body.position - Vector3.up * World.camera.size;
      float dt = Random.value + 0.5f;
      yield return new WaitForSeconds(dt);
    }
  }

  IEnumerator StepFargoControl() {
    GamePad.StartCutScene();

    yield return new WaitForSeconds(0.2f);
    World.current.CastStone(Family.BALLOON_STONE);
    Fargo fargo = World.current.fargo;
    fargo.StartManualControl();
    fargo.Jump();
    // Reads the first entry of the stone list as the balloon just cast and caps its flight speed.
    mBalloon = World.current.mStones[0] as BalloonStone;
    mBalloon.maxFlySpeed = balloonSpeed;
    World.camera.SetTarget(mBalloon.body);

    while (true) {
      fargo = World.current.fargo;
      float x = GamePad.GetAxis(GamePad.AXIS_HORIZONTAL);
      // Maps the stick to -1, 0 or 1; the facing only changes on nonzero input, so the character
      // keeps its last facing when idle.
      fargo.cockpit.direction.x = (x == 0 ? 0 : (x < 0 ? -1 : 1));
      fargo.cockpit.direction.y = 0;
      if (x < 0) {
        fargo.cockpit.face = Agent.FACE_LEFT;
      } else if (x > 0) {
        fargo.cockpit.face = Agent.FACE_RIGHT;
      }
      if (x != 0) {
        fargo.cockpit.action = Agent.ACTION_WALK;
      } else {
        fargo.cockpit.action = Agent.ACTION_IDLE;
      }
      yield return null;
    }
  }

  IEnumerator StepTimeControl() {
    float multiplier = 1;
    while (true) {
      float dt = Time.deltaTime;
      if (GamePad.GetButton(GamePad.BUTTON_CHAT)) {
        // Eases toward fastMultiplier while the button is held: going from 1 toward 10 at dt 1/60,
        // the first frame gives 1 + 9 × 5/60 = 1.75.
        multiplier = Mathf.Lerp(multiplier, fastMultiplier, 5 * dt);
      } else {
        multiplier = Mathf.Lerp(multiplier, 1, 5 * dt);
      }
      Time.timeScale = multiplier;
      yield return null;
    }
  }

  IEnumerator StepPlay() {
    yield return null;
    yield return null;

    curtain.FadeTo(0, 4);

    int lastWidth = 0, lastHeight = 0;
    float x = 0, y = 0;
    float speed = scrollSpeed;
    while (true) {
      if (lastWidth != Screen.width || lastHeight != Screen.height) {
        float widthByHeight = (float)Screen.width / (float)Screen.height;
        float sizeInWidth = creditCamera.orthographicSize * widthByHeight;
        lastWidth = Screen.width;
        lastHeight = Screen.height;
        // Puts the credit camera's right edge at the content's x plus its width. With orthographic
        // size 10 on a 16:9 screen the half-width is 17.78, so content at x 0 gives a camera x of
        // -10.78. This is recomputed only on resize.
        x = creditContent.localPosition.x + CREDIT_CONTENT_WIDTH - sizeInWidth;
      }
      float dt = Time.deltaTime;
      y += speed * dt;
      creditCameraBody.localPosition = new Vector3(x, y, -15);
      if (y >= top) {
        break;
      }
      if (y <= bottom) {
        break;
      }

      yield return null;
    }
    World.camera.SetTarget(null);
    yield return new WaitForSeconds(3f);
    yield return curtain.FadeTo(1, 2);
    Application.LoadLevel("level5-Ending");
  }
}
