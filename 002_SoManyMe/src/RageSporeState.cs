using UnityEngine;

[System.Serializable]
public class RageSporeState
{
	public Vector3 contractTip;
	/// <summary>
	/// x, y are a centre offset from the body and z, w the full width and height; OnValidate adds a
	/// 2 unit border.
	/// </summary>
	public Vector4 boundary;		// newer data, containing a border which is added to the frame
	public Vector4 frame;			// old data, containing the complete frame
	public RageSplinePoint[] points;
	/// <summary>
	/// xyz is a local position and w the radius of each particle.
	/// </summary>
	public Vector4[] particles;

	/// <summary>
	/// frame is not copied; OnValidate rebuilds it from boundary.
	/// </summary>
	public RageSporeState Clone()
	{
		RageSporeState rss = new RageSporeState();
		rss.boundary = boundary;
		rss.contractTip = contractTip;
		
		rss.points = new RageSplinePoint[points.Length];
		for (int i = points.Length - 1; i >= 0; i--) {
			rss.points[i] = points[i].Clone();
		}
		
		rss.particles = new Vector4[particles.Length];
		for (int i = particles.Length - 1; i >= 0; i--) {
			rss.particles[i] = particles[i];
		}
		
		return rss;
	}
}
