/*
 * Default floor behaviour. Move translates the motor directly and GetFloorRotation keeps it
 * upright. The FargoLog hooks return fixed defaults: the update is accepted, nothing is applied
 * and no point is given. PlanetFloor and SlopeFloor override Move and GetFloorRotation.
 */
using UnityEngine;

public class VectorFloor : MonoBehaviour {
	public virtual void Move (CharacterMotor motor, Vector3 direction, float length)	{
		motor.Translate(direction, length);
	}
	
	public virtual Quaternion GetFloorRotation (CharacterMotor motor)
	{
		return Quaternion.identity;
	}
	
	public virtual bool TryUpdateFargoLog (CharacterMotor motor, FargoLog mLog, bool inserted)
	{
		return true;
	}
	
	public virtual bool TryApplyFargoLogToFollower (Fargo fargo, CharacterMotor motor, FargoLog mLog, float mLogTime)
	{
		return false;
	}
	
	public virtual bool TryGetFargoLogPoint (FargoLog mLog, float time, out Vector3 result)
	{
		result = Vector3.zero;
		return false; 
	}
}
