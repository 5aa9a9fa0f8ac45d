using UnityEngine;
using System.Collections;

/// <summary>
/// Cloud-9 squad trooper. It fights like a Trooper and can also be sent on a scripted jump to a
/// point.
/// </summary>
public class Commando : Trooper {

	/// <summary>
	/// Height of the jump's apex above the higher of the start and the target.
	/// </summary>
	public float jumpHeight = 1.5f;

	public override int family {
		get { return Family.COMMANDO; }
	}

	public Coroutine JumpTo(Vector3 point) {
		return StartCoroutine(StepJumpTo(point));
	}

	/// <summary>
	/// Launches the parabola that lands on point and lets the Trooper's falling state carry the
	/// vertical part (gravity, landing); this step adds the constant horizontal speed each frame
	/// and ends when the falling state ends.
	/// </summary>
	private IEnumerator StepJumpTo(Vector3 point) {
		Vector3 d = point - body.position;
		d.z = 0f;

		// Rise to the apex, then fall from it to the target height; gravity is negative.
		float sUp = Mathf.Max(d.y, 0f) + jumpHeight;
		float vUp = Mathf.Sqrt(-2f * sUp * gravity);
		float tUp = -vUp / gravity;
		float sDown = sUp - d.y;
		float tDown = Mathf.Sqrt(2f * sDown / -gravity);
		// The horizontal speed spreads dx over the whole flight, so x arrives as the body lands.
		float vRight = d.x / (tUp + tDown);

		FaceTo(point);
		velocity = new Vector3(vRight, vUp, 0f);
		mState = STATE_FALLING;

		while (true) {
			yield return null;
			if (mState != STATE_FALLING) {
				break;
			}
			Move(Vector3.right, vRight * Time.deltaTime);
		}
		velocity.x = 0f;
	}
}
