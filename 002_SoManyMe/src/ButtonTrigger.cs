/*
 * Trigger volume that tells World which button the player is standing on, and passes presses to
 * the single handler a gate assigns to mOnPressButton. Colliders on the three block layers are
 * ignored.
 */
using UnityEngine;

public class ButtonTrigger : MonoBehaviour {
	public int priority = 10;
	public VoidEventHandler mOnPressButton;
	
	public delegate void VoidEventHandler();

	private Collider mLastCollider;
	private bool mLastColliderIsStone;
	
	private void OnTriggerEnter (Collider collider)
	{
		if (IsStoneCollider(collider))
		{
			return;
		}
		
		World.current.SetButtonTrigger(this);
	}
	
	private void OnTriggerStay (Collider collider)
	{
		if (IsStoneCollider(collider))
		{
			return;
		}
		
		World.current.SetButtonTrigger(this);
	}
	
	/// <summary>
	/// The layer test is cached for the last collider seen, so repeated OnTriggerStay calls from
	/// one collider skip the switch.
	/// </summary>
	bool IsStoneCollider (Collider collider)
	{
		if (mLastCollider != collider)
		{
			mLastCollider = collider;
			
			switch (mLastCollider.gameObject.layer)
			{
				case World.BLOCK_LAYER:
				case World.BLOCK_HITAREA_LAYER:
				case World.BLOCK_OBSERVE_LAYER:
					mLastColliderIsStone = true;
				return true;
				
				default:
					mLastColliderIsStone = false;
				return false;
			}
		}
		
		return mLastColliderIsStone;
	}
	
	////////////////////////////////////////////////////////////////////////////////
	/// PUBLIC
	
	public void PressButton ()
	{
		// A disabled component ignores presses, and the gates' LockGate relies on this.
		if (!enabled) 
		{
			return;
		}
		
		if (mOnPressButton != null) 
		{
			mOnPressButton();
		}
	}
}
