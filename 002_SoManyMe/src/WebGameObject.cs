/*
 * Takes the gamepad state as a decimal string and passes it to gamePad only when it differs from
 * the last value.
 */
using System;
using UnityEngine;

public class WebGameObject : MonoBehaviour {
	public WebGamePad gamePad;
	
	int mGamePadState = 0;
	int mLastGamePadState = 0;
	
	public void U(string gamePadState) {
		mGamePadState = Int32.Parse(gamePadState);
		if (mLastGamePadState == mGamePadState) {
			return;
		}
		mLastGamePadState = mGamePadState;
		
		gamePad.UpdateState(mLastGamePadState);
	}
}
