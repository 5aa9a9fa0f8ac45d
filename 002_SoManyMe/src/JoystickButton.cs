/*
 * Shows or hides a control sprite and sets its alpha through the renderer's material colour,
 * optionally pulsing it.
 */
using UnityEngine;
using System.Collections;

public class JoystickButton : MonoBehaviour
{
	public Renderer materialRenderer;
	float mAlpha = 1;

	void OnValidate ()
	{
		if (materialRenderer == null)
		{
			materialRenderer = renderer;
		}
	}

	/// <summary>
	/// Skips the material write when alpha is unchanged, so the per-frame test loop only writes on
	/// changes.
	/// </summary>
	public void SetAlpha(float alpha)
	{
		if (mAlpha == alpha)
		{
			return;
		}

		mAlpha = alpha;
		materialRenderer.material.SetColor("_Color",new Color(1,1,1,mAlpha));
	}

	public void ShowButton (float alpha)
	{
		SetAlpha(alpha);

		if (gameObject.activeSelf == false)
		{
			gameObject.SetActive(true);
		}
	}

	public void ShowButton ()
	{
		ShowButton(1);
	}

	public void HideButton ()
	{
		StopAllCoroutines();
		gameObject.SetActive(false);
	}

	public void SetVisible (bool value)
	{
		if (value)
		{
			ShowButton();
		}
		else
		{
			HideButton();
		}
	}

	public Coroutine Highlight ()
	{
		if (gameObject.activeSelf == false)
		{
			gameObject.SetActive(true);
		}

		return StartCoroutine(StepHighlight());
	}

	/// <summary>
	/// startTimer is 0, so timer equals Time.time; alpha rises from 0 to 1 in 0.2 s and falls back,
	/// repeating until HideButton stops it.
	/// </summary>
	IEnumerator StepHighlight ()
	{
		var startTimer = 0f;

		while (true)
		{
			var timer = Time.time - startTimer;
			SetAlpha(Mathf.PingPong(timer*5.0f,1));
			yield return null;
		}
	}
}
