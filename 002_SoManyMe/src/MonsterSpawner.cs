/*
 * Keeps a fixed set of monsters alive by respawning each one through a gate after it dies. Awake
 * registers every template in monsters as a pool prefab under a key built from its position, hides
 * the template and spawns a live copy at each template's spot. A dead copy reports through
 * OnMonsterDead, and its key joins a queue once its spawn time is near. One coroutine drains the
 * queue, playing the gate animations and walking each new copy from the gate back to its
 * template's position. A level reset cancels all of this, despawns the copies and starts over.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MonsterSpawner : MonoBehaviour, IResettable {
    public bool resettable = true;
    public Transform body;
    public Transform gate;
    public Animation clip;
    public SFXSet sound;
    public SFX warningSound;
    public SFX activateSound;
    public Monster[] monsters;
    /// <summary>
    /// Pool keys of dead monsters whose waits have ended, drained in order by StepSpawnMonsters.
    /// </summary>
    private Queue<int> mDeadMonsters;
    /// <summary>
    /// Maps a pool key back to its template, whose position becomes the copy's patrol point and
    /// whose parent becomes the copy's parent.
    /// </summary>
    private Dictionary<int, Monster> mParents;
    /// <summary>
    /// True while a StepSpawnMonsters loop runs, so that later deaths only add to the queue instead
    /// of starting a second loop.
    /// </summary>
    private bool mIsSpawningMonsters;
    private float mWarningTime;
    private float mOpenTime;
    private void Awake(){
        mParents = new Dictionary<int, Monster>();
        mDeadMonsters = new Queue<int>();
        for( int index = monsters.Length - 1; index >= 0; index-- ){
            Monster monster = monsters[index];
            Vector3 value = monster.body.position;
            // The low 10 bits hold the rounded y, the next 10 bits hold the rounded x, and 0x10 <<
            // 20 sets bit 24. Example: position (3.4, 7.6) rounds to 3 and 8, giving 16777216 +
            // 3072 + 8 = 16780296. Because of the masks, -1 becomes 1023, and templates whose
            // rounded positions match modulo 1024 share one key.
            int xComponent = (Mathf.RoundToInt(value.x) & 1023) << 10;
            int yComponent = (Mathf.RoundToInt(value.y) & 1023);
            monster.poolIndex = (0x10 << 20) | xComponent | yComponent;
            mParents[monster.poolIndex] = monster;
            SMMTools.SetActive(monster.gameObject, false);
            World.current.AddAgentPrefab(monster.poolIndex, monster.gameObject);
        }

        if( resettable ){
            World.current.AddResettable(this);
        }

        // Idle loops on layer 0, while warn and open play once on layer 1 above it.
        clip["idle"].wrapMode = WrapMode.Loop;
        clip["idle"].blendMode = AnimationBlendMode.Blend;
        clip["idle"].layer = 0;
        clip["warn"].wrapMode = WrapMode.Once;
        clip["warn"].blendMode = AnimationBlendMode.Blend;
        clip["warn"].layer = 1;
        clip["open"].wrapMode = WrapMode.Once;
        clip["open"].blendMode = AnimationBlendMode.Blend;
        clip["open"].layer = 1;
        clip.Stop();
        clip["idle"].enabled = true;
        clip["idle"].weight = 1f;
        // The spawn loop waits this long after starting the warning before it releases a monster.
        mWarningTime = clip["warn"].length + 0.1f;
        mOpenTime = clip["open"].length;
        SpawnAllChildrenImmediately();
    }
    private void SpawnAllChildrenImmediately(){
        for( int index = monsters.Length - 1; index >= 0; index-- ){
            Monster monster = monsters[index];
            Vector3 patrolPoint = monster.body.position;
            Monster child = (Monster) World.current.SpawnAgent(monster.poolIndex, monster.body.position, monster.body.rotation);
            child.patrolPoint = patrolPoint;
            child.OnMonsterDead = OnMonsterDead;
            child.body.parent = monster.body.parent;
        }
    }
    public void OnResetLevel() {
        // Stopping the coroutines cancels pending waits and any running loop, so the queue and the
        // flag must be reset here. Otherwise the flag would stay true and no later death would
        // start a loop.
        StopAllCoroutines();
        sound.Stop(warningSound);
        mDeadMonsters.Clear();
        mIsSpawningMonsters = false;
        for( int index = monsters.Length - 1; index >= 0; index-- ){
            World.current.DespawnAllAgentsInPool(monsters[index].poolIndex);
        }
        SpawnAllChildrenImmediately();
    }
    public void OnMonsterDead( Monster child ){
        StartCoroutine(StepOnMonsterDead(child.poolIndex, child.mSpawnTime));
    }
    /// <summary>
    /// The wait is timed so the warning ends at spawnTime. Example: with spawnTime 10, Time.time 7
    /// and mWarningTime 1.1, the wait is 1.9 seconds. If less than the warning time remains, the
    /// key is queued at once.
    /// </summary>
    private IEnumerator StepOnMonsterDead(int poolIndex, float spawnTime){
        float dt = spawnTime - Time.time;
        dt -= mWarningTime;
        if(dt > 0f){
            yield return new WaitForSeconds(dt);
        }
        mDeadMonsters.Enqueue(poolIndex);
        // The flag is set before the coroutine starts, so a second death in the same frame cannot
        // start another loop.
        if( !mIsSpawningMonsters ) {
            mIsSpawningMonsters = true;
            StartCoroutine(StepSpawnMonsters());
        }
    }
    /// <summary>
    /// Handles one key per pass: it warns, spawns at the gate, then holds for the open animation.
    /// Releases are therefore spaced by mWarningTime + mOpenTime.
    /// </summary>
    private IEnumerator StepSpawnMonsters(){
        mIsSpawningMonsters = true;
        while (mDeadMonsters.Count > 0) {
            int poolIndex = mDeadMonsters.Dequeue();
            Monster sampleMonster = mParents[poolIndex];

            sound.Play(warningSound);
            clip.Play("warn");
            clip.PlayQueued("open");

            yield return new WaitForSeconds(mWarningTime);

            sound.Stop(warningSound);
            sound.Play(activateSound);

            // The copy spawns at the gate and is then walked to its template's position, which is
            // also its patrol point.
            Vector3 patrolPoint = sampleMonster.body.position;
            Monster child = (Monster) World.current.SpawnAgent(poolIndex, gate.position, gate.rotation);
            child.patrolPoint = patrolPoint;
            child.OnMonsterDead = OnMonsterDead;
            child.body.parent = sampleMonster.body.parent;
            StartCoroutine(StepWalkTo(child, patrolPoint));

            yield return new WaitForSeconds(mOpenTime);
        }
        mIsSpawningMonsters = false;
    }
    private IEnumerator StepWalkTo(Monster child, Vector3 position){
        child.StartManualControl();
        yield return child.WalkTo(position.x);
        child.StopManualControl();
    }
    private void OnDrawGizmos(){
        if( monsters == null || monsters.Length < 1 || monsters[0] == null ){
            Color c = Color.red;
            c.a = 0.5f;
            Gizmos.color = c;
            Gizmos.DrawCube(transform.position + Vector3.up * 2.5f, new Vector3(5f, 5f, 0f));
        }
    }
}
