/*
 * Shows and hides the UI camera container by reference counting the requests for it. Each show
 * request takes a count and hands it back after a delay, so the container stays up until the last
 * overlapping panel's delay has run out. Artifact and costume popups wait until neither booth is
 * active, so only one of them is on screen at a time.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GUIBooth : MonoBehaviour
{
	public GameObject container;
	public Camera uiCamera;
	public TutorialBooth tutorial;
	public CostumeBooth costume;
	public ArtifactBooth artifact;
	public WalletBooth wallet;

	/// <summary>
	/// Number of open camera requests. Release can push it below zero, and then a single Allocate
	/// does not show the container again: from -1 it only reaches 0.
	/// </summary>
	private int mAllocCamera;
	private bool mShowingTutorial;

	public void AllocateCamera()
	{
		++mAllocCamera;
		if (mAllocCamera > 0) {
			SMMTools.SetActive(container, true);
		}
	}

	public void ReleaseCamera()
	{
		--mAllocCamera;
		if (mAllocCamera <= 0) {
			SMMTools.SetActive(container, false);
		}
	}

	public IEnumerator StepReleaseCamera(float delay)
	{
		yield return new WaitForSeconds(delay);
		ReleaseCamera();
	}

	public void ShowTutorial(string text)
	{
		// Only the first ShowTutorial of a run takes a count, so repeated calls change the text
		// without stacking counts. HideTutorial gives the count back after 3 s.
		if (!mShowingTutorial) {
			mShowingTutorial = true;
			AllocateCamera();			
		}
		tutorial.ShowTutorial(text);
	}

	public void HideTutorial()
	{
		tutorial.HideTutorial();
		if (mShowingTutorial) {
			mShowingTutorial = false;
			StartCoroutine(StepReleaseCamera(3f));
		}
	}
	
	public Coroutine ShowArtifact(int artifactKey)
	{
		return StartCoroutine(StepShowArtifact(artifactKey));
	}
	
	private IEnumerator StepShowArtifact(int artifactKey)
	{
		while (SMMTools.GetActive(costume.gameObject) 
			|| SMMTools.GetActive(artifact.gameObject)
			) {
			// The random 0.1–1.1 s pause staggers requests that start waiting in the same frame.
			yield return new WaitForSeconds(0.1f + UnityEngine.Random.value);
		}

		AllocateCamera();
		yield return artifact.ShowArtifact(artifactKey);
		StartCoroutine(StepReleaseCamera(1f));
	}
	
	public Coroutine ShowCostume(int costumeKey)
	{
		return StartCoroutine(StepShowCostume(costumeKey));
	}

	private IEnumerator StepShowCostume(int costumeKey)
	{
		while (SMMTools.GetActive(costume.gameObject) 
			|| SMMTools.GetActive(artifact.gameObject)
			) {
			yield return new WaitForSeconds(0.1f + UnityEngine.Random.value);
		}
		
		AllocateCamera();
		yield return costume.ShowCostume(costumeKey);
		StartCoroutine(StepReleaseCamera(1f));
	}

	public Coroutine ShowWallet()
	{
		return StartCoroutine(StepShowWallet());
	}
	
	private IEnumerator StepShowWallet()
	{
		AllocateCamera();
		yield return wallet.ShowWallet();
		StartCoroutine(StepReleaseCamera(1f));
	}
}
