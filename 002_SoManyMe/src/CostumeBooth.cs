/*
 * Shows a costume preview for a fixed time. ShowCostume puts the panel back at x 600, activates
 * the object and starts StepShowCostume. That coroutine spawns the costume under placeholder, sets
 * the title, replays the clip, waits 4.1 s, then despawns the costume and deactivates. Callers can
 * yield on the returned Coroutine to wait for the whole sequence.
 */
using UnityEngine;
using System.Collections;

public class CostumeBooth : MonoBehaviour {
	public UILabel titleLabel;

	public Transform placeholder;
	public Animation clip;

	public Transform panel;
	
	private CostumeController mCostume;
	
	/// <summary>
	/// Despawns any previous costume first so at most one is held, then spawns the new one with
	/// jelly 0.
	/// </summary>
	void LoadCostume(int key) {
		if (mCostume != null) {
			World.current.DespawnCostume(mCostume);
			mCostume = null;
		}
		
		mCostume = World.current.SpawnCostume(key, 0, placeholder.position, placeholder.rotation);
		
		Transform costumeTransform = mCostume.transform;
		costumeTransform.parent = placeholder;
		costumeTransform.localScale = Vector3.one;
		costumeTransform.localPosition = Vector3.zero;
		costumeTransform.localRotation = Quaternion.identity;
		
		titleLabel.text = SoManyMe.Costume.GetName(key);
	}
	
	public IEnumerator StepShowCostume(int costumeKey) {
		LoadCostume(costumeKey);
		
		clip.Stop();
		clip.Play();
		
		yield return new WaitForSeconds(4.1f);
		
		if (mCostume != null) {
			World.current.DespawnCostume(mCostume);
			mCostume = null;
		}
		
		SMMTools.SetActive(gameObject, false);
	}
	
	public Coroutine ShowCostume(int costumeKey) {
		panel.localPosition = new Vector3(600, 0 ,0);
		SMMTools.SetActive(gameObject, true);
		
		return StartCoroutine(StepShowCostume(costumeKey));
	}
}
