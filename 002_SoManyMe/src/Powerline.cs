/*
 * Relays a device's value to a set of outputs: any value of 1 or more powers them all, and
 * anything lower unpowers them. Its gizmo draws a bracket-shaped wire to each output, brighter
 * while the device is powered.
 */
using UnityEngine;

public class Powerline : MonoBehaviour {

	public Device device;
	public Device[] outputs;

	private void Awake()
	{
		// This is an assignment, so it replaces any handler already set on the device.
		device.OnDeviceValueChanged = OnDeviceValueChanged;
	}

	private void OnDeviceValueChanged(float value)
	{
		bool hasPower = value >= 1;

		for (int i = outputs.Length - 1; i >= 0; i --)
		{
			outputs[i].SetPower(hasPower);
		}
	}

	private void DrawGizmosOutput(Device outlet, Color color, bool value)
	{
		if (outlet == null)
		{
			return;
		}

		color.a = value ? 0.8f : 0.3f;
		Gizmos.color = color;

		Vector3 hi = transform.position;

		Vector3 bye = outlet.transform.position;
		// For example, from (0, 2) to (4, 5) the differing x drops the run to y 1.5, and the
		// horizontal bar is 4 - 0.2 = 3.8 long.
		float lower = hi.x != bye.x ? -0.5f : 0f;

		
		Vector3 theHi = new Vector3(hi.x, Mathf.Min(hi.y, bye.y) + lower, 0);
		Vector3 theBye = new Vector3(bye.x, Mathf.Min(hi.y, bye.y) + lower, 0);
		
		hi.z = -2;
		bye.z = -2;
		theHi.z = -2;
		theBye.z = -2;

		float th = 0.2f;

		Gizmos.DrawCube((hi + theHi) / 2f, new Vector3(th, Mathf.Abs(theHi.y - hi.y) + th, th));
		Gizmos.DrawCube((bye + theBye) / 2f, new Vector3(th, Mathf.Abs(theBye.y - bye.y) + th, th));
		Gizmos.DrawCube((theHi + theBye) / 2f, new Vector3(Mathf.Abs(theHi.x - theBye.x) - th, th, th));

		float r = 0.3f;
		Gizmos.DrawCube(hi + Vector3.up * th / 2f + Vector3.up * r, Vector3.one * 2 * r);
		Gizmos.DrawCube(bye + Vector3.up * th / 2f + Vector3.up * r, Vector3.one * 2 * r);

	}

	private void OnDrawGizmos()
	{
		bool value = false;

		if (device != null)
		{
			value = device.powered;
		}

		if (outputs != null)
		{
			for (int i = outputs.Length - 1; i >= 0; i --)
			{
				DrawGizmosOutput(outputs[i], new Color(0f, 128f, 255f), value);
			}
		}
		Gizmos.DrawIcon(transform.position, "network");
	}


}
