/*
 * Runs an intro sequence that shows three logo objects in turn, fading a black screen between
 * them, then fades a curtain and loads a level. WaitForSignal restarts the sequence and holds it
 * at the first logo until Signal clears pause.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class Menu : MonoBehaviour
{
	private float menuTime = 3;
	public GameObject origo;
	public GameObject x10;
	public GameObject unity;
	private bool pause;
	public Renderer blackScreen;
	public Curtain curtain;
	
	public void Awake ()
	{
		Application.ExternalCall("OnGameStart");
		Screen.showCursor = false;
		menuTime = Time.time + 3;
	}
	
	public void WaitForSignal (object args)
	{
		pause = true;
		StopAllCoroutines();
		StartCoroutine(Play());
	}
	
	public void Signal (object args)
	{
		pause = false;
	}

	public void Start ()
	{
		StartCoroutine(Play());
	}
	
	public IEnumerator Play ()
	{
		SMMTools.SetActive(x10, true);
		SMMTools.SetActive(origo, false);
		SMMTools.SetActive(unity, false);
		while (pause) yield return new WaitForSeconds(1);
		yield return new WaitForSeconds(1);
		yield return StartCoroutine(FadeScreen(1, 0.5f));
		SMMTools.SetActive(x10, false);
		SMMTools.SetActive(origo, true);
		SMMTools.SetActive(unity, false);
		yield return StartCoroutine(FadeScreen(0, 0.5f));
		yield return new WaitForSeconds(2);
		yield return StartCoroutine(FadeScreen(1, 0.5f));
		SMMTools.SetActive(x10, false);
		SMMTools.SetActive(origo, false);
		SMMTools.SetActive(unity, true);
		yield return StartCoroutine(FadeScreen(0, 0.5f));
		yield return new WaitForSeconds(1.5f);
		StartCoroutine(MenuExit());
	}

	public void SetValue (float v)
	{
		Color col = blackScreen.material.color;
		col.a = v;
		blackScreen.material.color = col;
	}

	public IEnumerator FadeScreen (float target, float sec)
	{
		LerpTimer timer = new LerpTimer(sec);
		while (timer.Step())
		{
			// The fade passes 1-target as its start, so each fade covers the full range between
			// the two ends rather than starting from the current alpha.
			SetValue(timer.Smooth(1-target, target));
			yield return null;
		}
	}
	
	public IEnumerator MenuExit ()
	{
		string location = null;
		int locationKey = -1;
		
		if (PlayerPrefs.HasKey ("LocationKey"))
		{
			locationKey = PlayerPrefs.GetInt("LocationKey");
			if (locationKey >= Application.levelCount)
				locationKey = -1;
		}
		
		// A missing, zero or out-of-range saved LocationKey falls back to the next level; for
		// example, key 7 with 5 levels becomes -1 and then loadedLevel+1.
		if (locationKey <= 0)
			locationKey = Application.loadedLevel+1;

		yield return curtain.FadeTo(1,0.5f);
		Application.LoadLevel(locationKey);
	}
}
