/*
 * Keeps two home mates reacting forever. After a random 2–3 s pause, each mate in turn shows a
 * random emoticon or jumps, and the second mate waits for the first to finish.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MateConversation : MonoBehaviour {
	public HomeMate mate1;
	public HomeMate mate2;
	public Animation clip1;
	public Animation clip2;
	
	private IEnumerator Start () {
		// jump1 is set to play once rather than loop.
		clip1["jump1"].wrapMode = WrapMode.Once;
		clip2["jump1"].wrapMode = WrapMode.Once;
		while (true) {
			yield return new WaitForSeconds(2f + Random.value);
			yield return StartCoroutine(StepRandomMate(mate1, clip1));
			yield return StartCoroutine(StepRandomMate(mate2, clip2));
		}
	}

	private IEnumerator StepRandomMate (HomeMate mate, Animation clip) {
		// A single roll picks the reaction: 0.2 angry, then 0.1 each for ask, happy, heart, like,
		// ok and panic, and the last 0.2 restarts the mate's animation twice. Emoticons last 1–2 s
		// and are followed by a 0–2 s wait. The animation branch ends after 1 s without that wait.
		float v = Random.value;
		if (v<0.2f) {
			World.current.SpawnEmoticon(Family.EMOTICON_ANGRY, mate, 2f*Vector3.up, 1f+Random.value);			
		} else if (v<0.3f) {
			World.current.SpawnEmoticon(Family.EMOTICON_ASK, mate, 2f*Vector3.up, 1f+Random.value);
		} else if (v<0.4f) {
			World.current.SpawnEmoticon(Family.EMOTICON_HAPPY, mate, 2f*Vector3.up, 1f+Random.value);
		} else if (v<0.5f) {
			World.current.SpawnEmoticon(Family.EMOTICON_HEART, mate, 2f*Vector3.up, 1f+Random.value);
		} else if (v<0.6f) {
			World.current.SpawnEmoticon(Family.EMOTICON_LIKE, mate, 2f*Vector3.up, 1f+Random.value);
		} else if (v<0.7f) {
			World.current.SpawnEmoticon(Family.EMOTICON_OK, mate, 2f*Vector3.up, 1f+Random.value);
		} else if (v<0.8f) {
			World.current.SpawnEmoticon(Family.EMOTICON_PANIC, mate, 2f*Vector3.up, 1f+Random.value);
		} else {
			clip.Stop();
			clip.Play();
			yield return new WaitForSeconds(0.5f);
			clip.Stop();
			clip.Play();
			yield return new WaitForSeconds(0.5f);
			yield break;
		}
		yield return new WaitForSeconds(2f*Random.value);
	}
}
