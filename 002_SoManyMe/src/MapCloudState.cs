/*
 * Serializable particle positions for one cloud layout; Clone copies the array, so changing the
 * copy leaves the original unchanged.
 */
using UnityEngine;

[System.Serializable]
public class MapCloudState
{
	public Vector4[] particles;
	
	public MapCloudState Clone()
	{
		MapCloudState clone = new MapCloudState();
		clone.particles = new Vector4[particles.Length];
		for(int i = particles.Length-1; i >= 0; i--)
		{
			clone.particles[i] = particles[i];
		}
		return clone;
	}
}
