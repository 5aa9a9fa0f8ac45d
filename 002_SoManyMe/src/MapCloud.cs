/*
 * Animates the cloud over an island between two particle layouts, states[0] and states[1], blended
 * by value from 0 to 1. Reaching 1 deactivates the cloud's game object.
 */
using UnityEngine;
using System.Collections;

public class MapCloud : MonoBehaviour
{
	public Transform body;
	[HideInInspector]
	public float value;
	
	public MapCloudState[] states;
	public Transform[] particles;
	
	public Renderer[] renderers;
	
	public void WarpToState(int index)
	{
		value = index;
		if(value >= 1.0f) //Disappeared
		{
			SMMTools.SetActive(gameObject, false);
			return;
		}
		
		MapCloudState state = states[index];
		for(int i = state.particles.Length-1; i >= 0; i--)
		{
			particles[i].localPosition = state.particles[i];
		}
	} 
	
	/// <summary>
	/// Blends between states[0] and states[1] whatever index is, so index only sets the target
	/// value, which value eases toward over sec real seconds.
	/// </summary>
	public IEnumerator StepLerpToState(int index, float sec)
	{
		float startState = value;
		float endState = index;
		if(startState == endState)
		{
			yield break;
		}
		
		float timer = 0;
		MapCloudState state1 = states[0];
		MapCloudState state2 = states[1];
		while(true)
		{
			timer += Time.deltaTime / Time.timeScale;
			float progress = Mathf.Clamp01(timer / sec);
			value = Mathf.Lerp(value, endState, progress);
			
			for(int i = state1.particles.Length-1; i >= 0; i--)
			{
				Transform particle = particles[i];
				particle.localPosition = Vector3.Lerp(state1.particles[i], state2.particles[i], value);
			}
			if(progress >= 1.0f) break;	
			yield return null;
		}
		if(value >= 1.0f) //Disappeared
		{
			SMMTools.SetActive(gameObject, false);
		}
	}
	
	public Coroutine LerpToState(int index, float sec)
	{
		// Stops any running blend first, so two never change value at once.
		StopAllCoroutines();
		return StartCoroutine(StepLerpToState(index, sec));
	}
}
