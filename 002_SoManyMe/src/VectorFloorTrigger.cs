/*
 * Hands its vectorFloor to any CharacterMotor that enters or stays in the trigger. vectorState and
 * vectorData are reset only when the floor actually changes, so a floor's per-motor state survives
 * repeated stay calls. On exit, with removeOnExit set, the floor is cleared only if the motor
 * still has this one. The last collider's motor is cached to skip repeated GetComponent lookups.
 */
using UnityEngine;

public class VectorFloorTrigger : MonoBehaviour {
	
	private Collider mLastCollider;
	private CharacterMotor mLastCharacterMotor;
	
	public bool removeOnExit;
	public VectorFloor vectorFloor;

	void OnTriggerEnter(Collider collider) {
		if (mLastCollider != collider)
		{
			mLastCollider = collider;
			mLastCharacterMotor = collider.gameObject.GetComponent<CharacterMotor>();
		}

		if (mLastCharacterMotor != null &&
			mLastCharacterMotor.vectorFloor != vectorFloor)
		{
			mLastCharacterMotor.vectorFloor = vectorFloor;
			// State 0 is PlanetFloor's STATE_NEW.
			mLastCharacterMotor.vectorState = 0;
			mLastCharacterMotor.vectorData = Vector3.zero;
		}
	}
	
	void OnTriggerStay(Collider collider) {
		if (mLastCollider != collider)
		{
			mLastCollider = collider;
			mLastCharacterMotor = collider.gameObject.GetComponent<CharacterMotor>();
		}

		if (mLastCharacterMotor != null &&
			mLastCharacterMotor.vectorFloor != vectorFloor)
		{
			mLastCharacterMotor.vectorFloor = vectorFloor;
			mLastCharacterMotor.vectorState = 0;
			mLastCharacterMotor.vectorData = Vector3.zero;
		}
	}
	
	void OnTriggerExit(Collider collider) {
		if (!removeOnExit)
		{
			return;
		}
		
		if (mLastCollider != collider)
		{
			mLastCollider = collider;
			mLastCharacterMotor = collider.gameObject.GetComponent<CharacterMotor>();
		}
		
		if (mLastCharacterMotor != null &&
			mLastCharacterMotor.vectorFloor == vectorFloor)
		{			
			mLastCharacterMotor.vectorFloor = null;
			mLastCharacterMotor.vectorState = 0;
			mLastCharacterMotor.vectorData = Vector3.zero;
		}		
	}
}
