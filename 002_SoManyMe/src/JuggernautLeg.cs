/*
 * Poses one leg each frame from three two-bone solvers, run in the order skeleton, thigh, boot.
 * Each solver computes joint points. This class copies those points onto the limb transforms, and
 * for thigh and boot it also turns each segment to face its next joint.
 */
using UnityEngine;

public class JuggernautLeg : MonoBehaviour {

	public Transform chassis;

	public Transform shoe;
	public Vector3 position {
		get {
			return shoe.position;
		}
		set {
			shoe.position = value;
		}
	}

	public JuggernautLimb skeleton;
	public JuggernautLimb thigh;
	public JuggernautLimb boot;
	
	public Vector3 end;
	public Vector3 middle;
	public Vector3 start;
	public float totalTime;

	[HideInInspector]
	public Vector3 velocity;
	
	public Quaternion footRotation = Quaternion.identity;
	
	private Quaternion FromRightToRotation(Vector3 b) {
		float a = Mathf.Atan2(b.y, b.x);
		// 57.29578 converts radians to degrees, giving a z rotation that turns +x toward b.
		return Quaternion.Euler(0f, 0f, a * 57.29578f);
	}
	
	private Quaternion FromToRotation(Vector3 a, Vector3 b) {
		float aa = Mathf.Atan2(a.y, a.x);
		float ba = Mathf.Atan2(b.y, b.x);
		float diff = ba - aa;
		return Quaternion.Euler(0f, 0f, diff * 57.29578f);
	}
	
	public void OnLateUpdate(float dt) {
		// The chassis x scale mirrors the segment angles: at -1, each segment vector's x is
		// negated before its angle is taken.
		float reverse = chassis.localScale.x;
		
		skeleton.OnLateUpdate(dt);
		skeleton.upperArm.position = skeleton.upperArmPoint;
		skeleton.lowerArm.position = skeleton.lowerArmPoint;
		skeleton.hand.position = skeleton.handPoint;
		
		thigh.OnLateUpdate(dt);
		thigh.upperArm.position = thigh.upperArmPoint;
		Vector3 delta = thigh.lowerArmPoint - thigh.upperArmPoint;
		thigh.upperArm.rotation = FromRightToRotation(new Vector3(reverse * delta.x, delta.y));
		
		delta = thigh.handPoint - thigh.lowerArmPoint;
		thigh.lowerArm.rotation = FromRightToRotation(new Vector3(reverse * delta.x, delta.y));
		thigh.hand.position = thigh.handPoint;
		
		boot.OnLateUpdate(dt);
		boot.upperArm.position = boot.upperArmPoint;
		delta = boot.lowerArmPoint - boot.upperArmPoint;
		boot.upperArm.rotation = FromRightToRotation(new Vector3(reverse * delta.x, delta.y));
		
		delta = boot.handPoint - boot.lowerArmPoint;
		boot.lowerArm.rotation = FromRightToRotation(new Vector3(reverse * delta.x, delta.y));
		boot.hand.position = boot.handPoint;
		
		// Eases the foot toward footRotation; at 60 frames per second, 20*dt closes about a third
		// of the remaining turn each frame.
		boot.hand.rotation = Quaternion.Lerp(boot.hand.rotation, footRotation, 20f * dt);
	}
}
