/*
 * Plays the title sequence. Egg bombs spawn continuously from one point, the camera flies in, the
 * title scales up and animates, the music fades, and after about seven seconds the next level
 * loads.
 */
using UnityEngine;
using System.Collections;

public class IslandScene : MonoBehaviour {
	public float spawnRate = 0.3f;
	public Transform spawnTarget;
	public Agent[] eggBombs;
	public SFXSet sound;
	public SFX logoAppearSound;
	public Transform cameraTarget, title;
	public Animation titleClip;
	
	IEnumerator StepSpawnEggBombs (Vector3 position, int total, float rate) {
		for (int i=0; i<total; ++i) {
			World.current.SpawnAgent(Family.FX_EGG_BOMB_ISLAND, position, Quaternion.identity);
			// With rate 0.3, each delay falls between 0.1 and 0.4 seconds.
			yield return new WaitForSeconds(0.1f + rate * Random.value);
		}
	}
	
	IEnumerator StepScaleObjectTo (Transform sender, Vector3 scale, float sec) {
		float timer = 0f;
		Vector3 startScale = sender.localScale;
		while (true) {
			timer += Time.deltaTime;
			float r = Mathf.Clamp01(timer/sec);
			// 2r - r² eases out, so at r 0.5 the scale is already three quarters of the way to its
			// target.
			float progress = 2f*r - r*r;
			sender.localScale = Vector3.Lerp(startScale, scale, progress);
			if (timer >= 1f) {
				break;
			}
			yield return null;
		}
	}
	
	void Awake () {
		// Egg bombs placed in the scene are despawned in Awake, before spawning starts.
		for (int i=eggBombs.Length-1; i>=0; --i) {
			World.current.DespawnAgent(eggBombs[i]);
		}
	}
	
	IEnumerator Start () {
		StartCoroutine(StepSpawnEggBombs(spawnTarget.position, 1000, spawnRate));
		
		sound.Play(logoAppearSound);
		World.camera.FlyTo(cameraTarget, 0.75f);
		yield return new WaitForSeconds(1f);
		
		StartCoroutine(StepScaleObjectTo(title, new Vector3(18f, 18f, 1f), 1f));
		titleClip.Play("appear");
		titleClip.PlayQueued("idle");
		yield return new WaitForSeconds(1f);
		
		World.music.FadeOut(4f);
		
		yield return new WaitForSeconds(5f);
		
		World.current.LoadLevel("#next");
	}
}
