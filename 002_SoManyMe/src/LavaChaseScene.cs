/*
 * Runs the volcano escape. StepPlay hides some objects and starts lava sound, explosions, turret
 * fire and a left edge pinned to the camera. It then drags a camera target leg by leg through the
 * waypoints, killing a player who leaves the view. After the legs, StepAssistBallooon guides the
 * player up on a balloon stone and zooms and whitens the screen with height. It then records the
 * story and loads the credits. On level reset the camera and target return to the last checkpoint
 * and play restarts from mSaveWaypointIndex.
 */
using UnityEngine;
using System.Collections;

public class LavaChaseScene : ChatScene, IResettable {

  private const int STATE_IDLE = 0;
  private const int STATE_PLAYING = 1;
  /// <summary>
  /// Becomes STATE_PLAYING once StepPlay has begun; OnResetLevel ignores resets until then.
  /// </summary>
  private int mState;
  private int mWaypointIndex;

  // ================================================================================
  // Exposed
  // ================================================================================

  public bool debug;
  /// <summary>
  /// Holds the waypoint index each run starts from. Only the debug Start sets it here, and a reset
  /// replays from it.
  /// </summary>
  private int mSaveWaypointIndex;
  public Transform chaseTarget;
  public LavaWaypoint[] chaseWaypoints;
  public FobanFireBallTurret[] fireTurrets;
  public GameObject[] disabledOnPlayObjects;
  public Transform rightEdgeContainer, leftEdgeContainer;
  public Curtain curtain;
  public Agent[] smallExplosions, mediumExplosions, largeExplosions;
  public SFX volcanoRockHit;
  public Song chaseSong;
  public SFXSet sound;
  public SFX volcanoRockShoot, earthQuakeLoop;
  public AmbientProxy loudLavaAmbient;

  private float mChaseSpeed = 5;
  public float chaseSpeed = 5;
  public bool deathOnOffScreen = true;


  // ================================================================================
  // Runtime Code
  // ================================================================================

  void Awake() {
    World.current.AddResettable(this);

    // The scene's pre-placed explosions are tagged with their pool family and handed back to the
    // world, so the explosion loops can later spawn them by family.
    for (int i = smallExplosions.Length - 1; i >= 0; --i) {
      Agent agent = smallExplosions[i];
      agent.poolIndex = Family.FX_CAVE_EXPLOSION_SMALL;
      World.current.DespawnAgent(agent);
    }
    for (int i = mediumExplosions.Length - 1; i >= 0; --i) {
      Agent agent = mediumExplosions[i];
      agent.poolIndex = Family.FX_CAVE_EXPLOSION_MEDIUM;
      World.current.DespawnAgent(agent);
    }
    for (int i = largeExplosions.Length - 1; i >= 0; --i) {
      Agent agent = largeExplosions[i];
      agent.poolIndex = Family.FX_CAVE_EXPLOSION_LARGE;
      World.current.DespawnAgent(agent);
    }

  }

  void Start() {
    if (debug) {
      Turntable.shared.PlaySong(null);
      Vector3 p = World.current.player.origin;
      int index = 0;
      float min = float.MaxValue;
      // Picks the waypoint nearest the player by squared distance, which orders the same as
      // distance without a square root.
      for (int i = chaseWaypoints.Length - 1; i >= 0; --i) {
        float dist = (p - chaseWaypoints[i].body.position).sqrMagnitude;
        if (min > dist) {
          min = dist;
          index = i;
        }
      }
      mSaveWaypointIndex = index;
      Play();
    }
  }

  public override IEnumerator StepPlay() {
    for (int i = disabledOnPlayObjects.Length - 1; i >= 0; --i) {
      SMMTools.SetActive(disabledOnPlayObjects[i], false);
    }
    // Stop then Play restarts the ambient from the beginning on each replay.
    loudLavaAmbient.Stop();
    loudLavaAmbient.Play();
    sound.Play(earthQuakeLoop);

    World.current.ExitRoom(null);
    mState = STATE_PLAYING;
    StartCoroutine(StepPlayExplosions());
    StartCoroutine(StepPlayExplosions());
    StartCoroutine(StepPlayFireballTurrets());

    StartCoroutine(StepPlayLeftEdge());

    yield return new WaitForSeconds(1);
    Turntable.shared.PlaySong(chaseSong);
    Vector3 chasePoint = World.current.player.body.position;
    chaseTarget.position = chasePoint;
    World.camera.SetTarget(chaseTarget);

    int totalWaypoints = chaseWaypoints.Length;
    mWaypointIndex = mSaveWaypointIndex;
    while (mWaypointIndex < totalWaypoints) {
      LavaWaypoint waypoint = chaseWaypoints[mWaypointIndex];
      // Null entries are skipped; the last entry only ends the loop and is never travelled to or
      // played.
      if (waypoint == null) {
        mWaypointIndex++;
        continue;
      }
      if (mWaypointIndex == totalWaypoints - 1) break;
      Vector3 startPoint = chaseTarget.position;
      // Each leg heads straight from the target's current position toward the waypoint. It ends
      // only once the target's x falls below the waypoint's x, checked after at least one step.
      Vector3 direction = (waypoint.body.position - startPoint).normalized;
      float targetX = waypoint.body.position.x;
      while (true) {

        if (deathOnOffScreen) {
          Agent player = World.current.player;
          if (player != null && ! World.camera.IsPointVisible(player.origin, 1.0f)) {
            // Leaving the view kills the player and ends this coroutine. The other loops keep
            // running until OnResetLevel stops them all.
            player.OnDead();
             yield break;
          }
        }

        float dt = Time.deltaTime;
        chaseTarget.position += direction * chaseSpeed * dt;
        World.camera.SetTarget(chaseTarget);
        World.camera.Shake(1.5f);
        yield return null;
        if (chaseTarget.position.x < targetX) {
          break;
        }
      }
      waypoint.Play();
      mWaypointIndex++;
    }

    SMMTools.SetActive(leftEdgeContainer.gameObject, false);

    StartCoroutine(StepAssistBallooon());
  }

  private Stone FindBalloonStone() {
    Vector3 playerPosition = World.current.player.body.position;
    for (int i = World.current.mStones.Count - 1; i >= 0; --i) {
      Stone stone = World.current.mStones[i];
      // Scans from the end, so the last balloon stone in the list wins; returns null when there is
      // none.
      if (stone.family != Family.BALLOON_STONE) continue;
      return stone;
    }
    return null;
  }

  IEnumerator StepAssistBallooon() {
    curtain.SetColor(new Color(1f, 1f, 1f, 0));
    SMMTools.SetActive(curtain.gameObject, true);
    World.camera.Shake(1f);
    StartCoroutine(StepPlayEndingExplosions());
    while (true) {
      float dt = Time.deltaTime;
      Vector3 playerPosition = World.current.player.body.position ;
      Stone balloonStone = FindBalloonStone();
      if (balloonStone != null) {
        if (balloonStone.body.position.y > 45f) {
          // Once the balloon is above y 45 and the player is not at least 0.2 above it, its
          // collider is disabled for 0.3 s and fargo jumps to 2 units over it. The loop waits for
          // that landing.
          if (World.current.player.body.position.y < balloonStone.body.position.y + 0.2f) {
            balloonStone.DisableCollider(0.3f);
            yield return World.current.fargo.JumpTo(balloonStone.body.position + Vector3.up * 2f);
          }
        }
        Vector3 stonePosition = balloonStone.body.position;
        if (stonePosition.x >= 36f && stonePosition.x <= 46f) {
          float springness = 0.5f;
          if (stonePosition.y > 50f) {
            springness = 1f;
          }
          // Between x 36 and 46 the stone eases toward x 41, twice as firmly above y 50, and the
          // player eases toward the stone ten times faster. At springness 0.5 and dt 1/60, the
          // stone closes 0.83% of its gap per frame and the player 8.3%.
          stonePosition.x = Mathf.Lerp(stonePosition.x, 41f, springness * dt);
          balloonStone.body.position = stonePosition;
          playerPosition = World.current.player.body.position;
          playerPosition.x = Mathf.Lerp(playerPosition.x, stonePosition.x, 10 * springness * dt);
          World.current.player.body.position = playerPosition;
        }
      }
      World.camera.SetTarget(chaseTarget);

      Vector3 nextTarget = chaseTarget.position;
      // The target never drops: it stays at least at the player's height minus 7.
      nextTarget.y = Mathf.Max(nextTarget.y, playerPosition.y - 7f);
      chaseTarget.position = nextTarget;

      if (deathOnOffScreen) {
        Agent player = World.current.player;
        if (player != null) {
          // Here death is falling more than 2 units below cameraBounds.y, instead of the
          // visibility test used during the chase.
          if (player.origin.y + 2 < World.camera.cameraBounds.y) {
            player.OnDead();
            yield break;
          }
        }
      }
      float y = World.camera.body.position.y;
      World.camera.Shake(Mathf.Clamp01(Mathf.InverseLerp(45f, 70f, y)) * 2f + 1f);
      // Camera height drives the finale. At y 57, progress is 13/26 = 0.5, giving size 7.5,
      // curtain alpha 0.5 and shake 1 + 2 × 0.48 = 1.96; at y 70 the loop ends.
      float progress= Mathf.Clamp01(Mathf.InverseLerp(44f, 70f, y));
      World.camera.size = Mathf.Lerp(10, 5, progress);
      curtain.SetAlpha(progress);
      if (progress >= 1f) break;

      yield return null;
    }

    // Story progress is committed before the short wait and the credit level load.
    SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.ESCAPE_VOLCANO);
    SoManyMe.Preference.profile.Commit();

    yield return new WaitForSeconds(0.5f);
    Application.LoadLevel("level5-Credit");
  }

  IEnumerator StepPlayFireballTurrets() {
    int totalTurrets = fireTurrets.Length;
    while (true) {
      yield return new WaitForSeconds(Random.value * 0.5f + 1.5f);
      Vector3 rr = World.camera.body.position;
      // Moves the turret container to the camera's cameraBounds.z before each shot, every 1.5 to 2
      // seconds.
      rr.x = World.camera.cameraBounds.z;
      rightEdgeContainer.position = rr;

      FobanFireBallTurret turret = fireTurrets[Random.Range(0, totalTurrets)];
      sound.Play(turret.shootSound);
      turret.FireOneShot();
    }
  }

  IEnumerator StepPlayLeftEdge() {
    SMMTools.SetActive(leftEdgeContainer.gameObject, true);
    while (true) {
      Vector3 ll = World.camera.body.position;
      ll.x = World.camera.cameraBounds.x;
      leftEdgeContainer.position = ll;
      yield return null;
    }
  }

  IEnumerator StepPlayExplosions() {
    while (true) {
      yield return new WaitForSeconds(0.2f + Random.value * 0.3f);
      Vector3 rr = World.camera.body.position;
      // Two copies of this loop run. Each places a hit 4 to 7 units in from cameraBounds.z, within
      // ±0.9 times the camera size of its centre vertically.
      rr.x = World.camera.cameraBounds.z - 4 - Random.value * 3;
      rr.y += (Random.value - 0.5f) * 1.8f * World.camera.size;
      rr.z = -5;

      sound.Play(volcanoRockHit);

      // The random type splits as 60% small, 10% medium and 30% large.
      float type = Random.value;
      if (type >= 0.4f) {
        World.current.SpawnAgentIfAvailable(Family.FX_CAVE_EXPLOSION_SMALL, rr, Quaternion.identity);
      } else if (type >= 0.3f) {
        World.current.SpawnAgentIfAvailable(Family.FX_CAVE_EXPLOSION_MEDIUM, rr, Quaternion.identity);
      } else {
        World.current.SpawnAgentIfAvailable(Family.FX_CAVE_EXPLOSION_LARGE, rr, Quaternion.identity);
      }
    }
  }

  IEnumerator StepPlayEndingExplosions() {
    float delay = 0.5f;
    float counter = 0;
    float t = 0;
    while (true) {
      t += Time.deltaTime;
      counter += Time.deltaTime;
      if (counter <= delay) {
        yield return null;
        continue;
      }
      counter = 0;
      // The gap shrinks with time t: at t = 2 it is 0.05 to 0.30 s, and from t = 4.5 it stays 0.05
      // s. Spawns also rise higher above cameraBounds.y as t grows.
      delay = 0.05f + Random.value * Mathf.Max(0, 0.45f - t * 0.1f);

      Vector3 rr = World.camera.body.position;
      rr.x += (Random.value - 0.5f) * 2.4f * World.camera.size;
      rr.y = World.camera.cameraBounds.y + 1f + Random.value * t * 1.5f;
      rr.z = -5;

      float type = Random.value;
      if (type >= 0.4f) {
        World.current.SpawnAgentIfAvailable(Family.FX_CAVE_EXPLOSION_SMALL, rr, Quaternion.identity);
      } else if (type >= 0.3f) {
        World.current.SpawnAgentIfAvailable(Family.FX_CAVE_EXPLOSION_MEDIUM, rr, Quaternion.identity);
      } else {
        World.current.SpawnAgentIfAvailable(Family.FX_CAVE_EXPLOSION_LARGE, rr, Quaternion.identity);
      }
      yield return null;
    }
  }

  public void OnResetLevel() {
    // Resets before the chase starts are ignored. Afterwards, every loop is stopped; camera size,
    // shake, curtain and left edge are put back; and both camera and target move to the last
    // checkpoint before Play runs again.
    if (mState != STATE_PLAYING) return;
    StopAllCoroutines();

    loudLavaAmbient.Stop();

    World.camera.size = 10;
    SMMTools.SetActive(curtain.gameObject, false);
    SMMTools.SetActive(leftEdgeContainer.gameObject, false);
    chaseTarget.position = World.current.GetLastCheckpoint();
    World.camera.Shake(0);
    World.camera.body.position = World.current.GetLastCheckpoint();
    Play();
  }

  // ================================================================================
  // Unity Editor Stuff
  // ================================================================================

  void OnDrawGizmos() {
    if (chaseWaypoints != null) {
      Gizmos.color = Color.white;
      int last = chaseWaypoints.Length;
      if (last > 0) {
        LavaWaypoint a = chaseWaypoints[0];
        // Joins consecutive non-null waypoints, bridging over null entries.
        for (int i = 1; i < last; ++i) {
          LavaWaypoint b = chaseWaypoints[i];
          if (b == null) continue;
          if (a != null) {
            Gizmos.DrawLine(a.body.position, b.body.position);
          }
          a = b;
        }
      }
    }
  }
}
