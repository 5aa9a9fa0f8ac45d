/*
 * Drives up to two Device components from one boolean: the output gets the value and the negative
 * output gets its inverse. Awake flags both devices as battery-fed, so a device's own Start leaves
 * its power state alone. OnDrawGizmos draws each wire in the editor, more opaque for the side that
 * is currently powered.
 */
using UnityEngine;

public class Battery : MonoBehaviour
{
	public Device output;
	public Device negativeOutput;
	
	bool mValue;
	
	void Awake()
	{
		if(output)
			output.useBattery = true;
		if(negativeOutput)
			negativeOutput.useBattery = true;
	}
	
	public void SetPower(bool value)
	{
		// Kept only so the gizmos can show which output is live.
		mValue = value;
		if(output)
			output.SetPower(value);
		if(negativeOutput)
			negativeOutput.SetPower(!value);
	}
	
	void DrawGizmosOutput(Device outlet, Color color, bool value)
	{
		if(outlet == null)
			return;
		color.a = value ? 0.8f : 0.3f;
		Gizmos.color = color;
		Vector3 from = transform.position;
		Vector3 to = outlet.transform.position;
		// When the two ends differ in x, the horizontal segment drops half a unit below the lower
		// end, so the wire runs under both objects instead of through them.
		float yOffset = from.x != to.x ? -0.5f : 0;
		Vector3 l1 = new Vector3(from.x, Mathf.Min(from.y, to.y) + yOffset, 0);
		Vector3 l2 = new Vector3(to.x, Mathf.Min(from.y, to.y) + yOffset, 0);
		float p = 0.2f;
		// All wire pieces are put on one plane at z = -2.
		from.z = -2;
		to.z = -2;
		l1.z = -2;
		l2.z = -2;
		Gizmos.DrawCube((from + l1)/2, new Vector3(p, Mathf.Abs(l1.y - from.y) + p, p));
		Gizmos.DrawCube((to + l2)/2, new Vector3(p, Mathf.Abs(l2.y - to.y) + p, p));
		// The bottom bar spans the two vertical pieces, shortened by the wire thickness p.
		Gizmos.DrawCube((l1 + l2)/2, new Vector3(Mathf.Abs(l2.x - l1.x) -p, p, p));
		float ho = 0.3f;
		// A cube of side 0.6 just above each end marks the connection point.
		Gizmos.DrawCube(from + Vector3.up * p/2 + Vector3.up * ho, Vector3.one * 2 * ho);
		Gizmos.DrawCube(to + Vector3.up * p/2 + Vector3.up * ho, Vector3.one * 2 * ho);
	}
	
	void OnDrawGizmos()
	{ 
		DrawGizmosOutput(output, new Color(0, 128, 255), mValue);
		DrawGizmosOutput(negativeOutput, new Color(255, 0, 128), !mValue);
	}
}
