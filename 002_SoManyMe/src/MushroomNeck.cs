/*
 * Turns the neck once in Awake to point away from bounceTarget, then pins that world rotation
 * every frame.
 */
using UnityEngine;

public class MushroomNeck : MonoBehaviour {
    public Transform neck;

    public Transform bounceTarget;

    private void Awake(){
        // Example: with the target straight below the neck, atan2 gives 90 degrees, so the neck
        // turns by 180 minus this object's own z angle.
        neck.Rotate(
            0f,
            0f,
            Mathf.Atan2(
                neck.position.y - bounceTarget.position.y,
                neck.position.x - bounceTarget.position.x
            ) * Mathf.Rad2Deg + 90f - transform.eulerAngles.z
        );
        mNeckRotation = neck.rotation;
    }

    private Quaternion mNeckRotation;
    private void LateUpdate() {
        // Reapplying the stored rotation after animation overrides any change made this frame.
        neck.rotation = mNeckRotation;
    }
}
