/*
 * Registration runs StepPlay, which calls Play, waits timeout seconds, then has World.current
 * despawn the agent. Unregistering stops these coroutines; with despawnWhenReset set, a level
 * reset despawns it at once. Debug mode calls Play once, three seconds after Start.
 */
using UnityEngine;
using System.Collections;

public class TimeoutParticle : Agent, IResettable
{
	public float timeout;
	public bool despawnWhenReset;
	public bool debug;
	void Awake () {
		if(despawnWhenReset) {
			World.current.AddResettable(this);
		}
	}

	void Start () {
		if(debug) {
			StartCoroutine(StepDebug());
		}
	}
	
	IEnumerator StepDebug() {
		yield return new WaitForSeconds(3f);
		Play();
	}
	
	public override void OnRegister ()
	{
		base.OnRegister ();
		StartCoroutine(StepPlay());
	}
	
	public override void OnUnregister()	{
		StopAllCoroutines();
		base.OnUnregister();
	}
	
	public virtual void Play() {}
	
	public IEnumerator StepPlay()
	{
		Play();
		yield return new WaitForSeconds(timeout);
		World.current.DespawnAgent(this);
	}
	
	public void OnResetLevel() {
		StopAllCoroutines();
		World.current.DespawnAgent(this);
	}
}
