/*
 * Turns emission on or off for every particle emitter on this object and its children.
 */
using System;
using UnityEngine;

[Serializable]
public class SpecialEffectHandler: MonoBehaviour
{
	private bool effectActive;

	public virtual void SetSpecialEffectActive(bool on)
	{
		// Skips the component scan when the requested state already matches the cached flag.
		if(on != effectActive)
		{
			Component[] emitters = GetComponentsInChildren(typeof(ParticleEmitter));
			int num = 0;
			Component[] array = emitters;
			for (int length = array.Length; num < length; num++)
			{
				((ParticleEmitter)array[num]).emit = on;
			}
			effectActive = on;
		}
	}

}
