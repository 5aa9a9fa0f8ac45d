/*
 * Shows the popup for a newly gained artifact. ShowArtifact moves the panel to x 600, activates
 * the object and starts StepShowArtifact. That coroutine loads and parents the artifact model,
 * restarts the animation, waits 4.1 seconds, destroys the model and hides the booth again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// Esse eh o menu que a gente vê quando ganha uma tralha, 
/// juntamente com a animacao que tocam
public class ArtifactBooth : MonoBehaviour {
	
	public UILabel titleLabel;
	public UILabel subtitleLabel;
	public UILabel descriptionLabel;
	public Transform placeholder;
	public Animation clip;
	public Transform panel;
	
	GameObject mItem;

	void LoadArtifact(int key) {
		if (mItem != null) {
			Destroy(mItem);
			mItem = null;
		}
		// The key packs an artifact id in its low 10 bits and a mode above them; e.g. 2053 =
		// 2*1024 + 5 is artifact 5 in mode 2, the shop case. Mode 1 shows a blueprint, and any
		// other mode means acquired.
		int artifactKey = key & 1023;
		int mode = key >> 10;
		
		GameObject prefab;
		if (mode == 1) {
			prefab = Resources.Load("Artifact/Blueprint") as GameObject;
			subtitleLabel.text = Localized.Text("Available to Craft!");
		} else if (mode == 2) {
			string resourceName = SoManyMe.Artifact.GetResourceName(artifactKey);
			prefab = Resources.Load("Artifact/" + resourceName) as GameObject;
			subtitleLabel.text = Localized.Text("Delivered to Shop!");
		} else {
			string resourceName = SoManyMe.Artifact.GetResourceName(artifactKey);
			prefab = Resources.Load("Artifact/" + resourceName) as GameObject;
			subtitleLabel.text = Localized.Text("Acquired!");
		}
		// These labels are overwritten at the end by GetName and GetDescription called on the full
		// packed key.
		titleLabel.text = SoManyMe.Artifact.GetShortName(artifactKey);
		descriptionLabel.text = SoManyMe.Artifact.GetShortDescription(artifactKey);
		mItem = Instantiate(prefab, placeholder.position, Quaternion.identity) as GameObject;
		Transform t = mItem.transform;
		// Parent first, then reset the local transform so the model sits exactly on the
		// placeholder at its own scale.
		t.parent = placeholder;
		t.localScale = Vector3.one;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		
		titleLabel.text = SoManyMe.Artifact.GetName(key);
		descriptionLabel.text = SoManyMe.Artifact.GetDescription(key);
	}
	
	public IEnumerator StepShowArtifact(int artifactKey) {
		LoadArtifact(artifactKey);

		// Stop before Play restarts the clip from its beginning even if it is still running.
		clip.Stop();
		clip.Play();

		yield return new WaitForSeconds(4.1f);

		if (mItem != null) {
			Destroy(mItem);
			mItem = null;
		}
		
		SMMTools.SetActive(gameObject, false);
	}

	public Coroutine ShowArtifact(int artifactKey) {
		panel.localPosition = new Vector3(600f, 0f, 0f);
		SMMTools.SetActive(gameObject, true);
		return StartCoroutine(StepShowArtifact(artifactKey));
	}
}
