/*
 * Solves a two-segment limb in the XY plane. From a shoulder target and a hand target it picks an
 * elbow point that keeps both segment lengths, then stores the three points for a caller such as a
 * leg to apply. ReloadData precomputes the reachable distance range and must run again whenever
 * the lengths change.
 */
using UnityEngine;

/// <summary>
/// 두개의 막대로 이루어진 링크드 조인트를 역운동꼴로 구현한다.
/// 목표점에 대한 형상을 결정한다.
/// </summary>
public class JuggernautLimb : MonoBehaviour {
	public bool fixUpper = true;
	public float upperArmLength = 2.5f;
	public float lowerArmLength = 1.4f;
	public Transform upperArm;
	public Transform lowerArm;
	public Transform hand;
	
	public Transform elbowTarget;
	public Transform upperArmTarget;
	public Transform handTarget;
	
	private float mMinLength;
	private float mMaxLength;
	private float mSquaredMinLength;
	private float mSquaredMaxLength;
	private float mSquaredUpperArmLength;
	private float mDiffSquaredUpperAndLowerLength;
	private int mLastResult = 0;

	public Vector3 upperArmPoint = Vector3.zero;
	public Vector3 lowerArmPoint = Vector3.zero;
	public Vector3 handPoint = Vector3.zero;

	public bool debug = false;
	public Color debugColor;
	
	void Awake() {
		ReloadData();
	}

	public void ReloadData() {
		// The 0.01 margins keep the shoulder-hand distance strictly inside the reachable range so
		// the elbow height stays real; lengths 2.5 and 1.4 give 1.11 to 3.89.
		mMinLength = Mathf.Abs(upperArmLength - lowerArmLength) + 0.01f;
		mMaxLength = upperArmLength + lowerArmLength - 0.01f;
		mSquaredMinLength = mMinLength * mMinLength;
		mSquaredMaxLength = mMaxLength * mMaxLength;
		
		mSquaredUpperArmLength = upperArmLength * upperArmLength;
		mDiffSquaredUpperAndLowerLength = mSquaredUpperArmLength - lowerArmLength * lowerArmLength;
	}
	
	public void OnLateUpdate(float dt) {
		Vector3 upper = upperArmTarget.position;
		Vector3 hand = handTarget.position;
		upper.z = 0f;
		hand.z = 0f;
		
		Vector3 delta = hand - upper;
		Vector3 d = delta.normalized;
		float squaredLength = delta.sqrMagnitude;
		float length;
		
		// 최소거리 이하일 때
		if (squaredLength < mSquaredMinLength) {
			delta = d * mMinLength;
			// Out-of-range targets are pulled along the same line: fixUpper keeps the shoulder and
			// moves the hand, otherwise the shoulder moves.
			if (fixUpper) {
				hand = upper + delta;
			} else {
				upper = hand - delta;
			}
			squaredLength = mSquaredMinLength;
			length = mMinLength;
		// 최대거리 이상일 때
		} else if (mSquaredMaxLength < squaredLength) {
			delta = d * mMaxLength;
			if (fixUpper) {
				hand = upper + delta;
			} else {
				upper = hand - delta;
			}
			squaredLength = mSquaredMaxLength;
			length = mMaxLength;
		// 거리가 가능할 때
		} else {
			length = Mathf.Sqrt(squaredLength);
		}
		
		// By the law of cosines, x is the distance along d to the elbow's foot point and y is the
		// elbow's offset across it: lengths 2.5 and 1.4 at distance 3 give x = 13.29/6 ≈ 2.215 and
		// y ≈ 1.16.
		float x = (mDiffSquaredUpperAndLowerLength + squaredLength) / (2f * length);
		float y = Mathf.Sqrt(mSquaredUpperArmLength - x * x);
		
		// 시작지점에서 끝지점으로 향하는 수평선에 대한 법선벡터로서 몸체와 같은 평면위에 있는 수직선 성질을 가진다. 
		Vector3 vnormal = Vector3.Cross(d, Vector3.forward);
		Vector3 v = y * vnormal;
		Vector3 s = upper + x * d;
		Vector3 expect1 = s + v;
		Vector3 expect2 = s - v;
		
		Vector3 t = elbowTarget.position;
		float squaredLength1 = Vector3.SqrMagnitude(expect1 - t);
		float squaredLength2 = Vector3.SqrMagnitude(expect2 - t);
		float diff = squaredLength1 - squaredLength2;
		Vector3 arm;
		// A candidate wins only when it is closer to elbowTarget by more than 2 in squared
		// distance; otherwise the last choice stays, so the elbow does not flip near the midpoint.
		if (diff < -2f) {
			arm = expect1;
			mLastResult = 1;
		} else if (diff > 2f) {
			arm = expect2;
			mLastResult = 2;
		} else if (mLastResult == 1) {
			arm = expect1;
		} else if (mLastResult == 2) {
			arm = expect2;
		} else {
			// Before any decisive choice, takes the candidate nearest the current lower arm.
			Vector3 lower = lowerArm.position;
			squaredLength1 = Vector3.SqrMagnitude(expect1 - lower);
			squaredLength2 = Vector3.SqrMagnitude(expect2 - lower);
			if (squaredLength1 < squaredLength2) {
				arm = expect1;
			} else {
				arm = expect2;
			}
		}
	
		lowerArmPoint = arm;
		handPoint = hand;
		upperArmPoint = upper;
	}

	void OnDrawGizmos() {
		if (!debug) {
			return;
		}
		
		if (upperArm == null) {
			return;
		}
		
		if (lowerArm == null) {
			return;
		}
		
		if (hand == null) {
			return;
		}
		
		Gizmos.color = debugColor;
		Gizmos.DrawLine(upperArm.position, lowerArm.position);
		Gizmos.DrawLine(lowerArm.position, hand.position);
	}
}
