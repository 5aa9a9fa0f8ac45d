/*
 * Drives a 0..1 value each frame from an on/off powered flag, and mode sets the shape of the
 * motion. OnPowered and OnUnpowered flip the flag. Update moves value by speed times the frame
 * time, optionally without time scale. ReloadPower snaps value to its resting point for the mode
 * and then sends DidReloadPower. Awake records the starting value so that OnResetLevel can restore
 * it.
 */
using UnityEngine;

[System.Serializable]
[AddComponentMenu("Electric/Analog Device")]
public class AnalogDevice : MonoBehaviour
{
    public AnalogMode mode = AnalogMode.Smoothen;
    public bool powered;
    public float value;
    public float speed = 1.0f;
    public float loopThreshold = 0.05f;

    private float loopTarget;
    [System.NonSerialized]
    public float initialValue;
    private float internalValue;
    public bool ignoreTimeScale;

    public void Awake () { initialValue = value; }
    public void OnResetLevel () { value = initialValue; }

    public void Update ()
    {
		float _deltaTime = Time.deltaTime;
		if (ignoreTimeScale)
			_deltaTime /= Time.timeScale;
        if (mode == AnalogMode.None)
        {
            // Nothing changes here
        }
		else if (mode == AnalogMode.Smoothen)
		{
			// Each frame closes the fraction speed*dt of the remaining gap, so value approaches 0
			// or 1 without a fixed arrival time.
			value = Mathf.Lerp(value, (powered ? 1f : 0f), speed * _deltaTime);
		}
		else if (mode == AnalogMode.Linear)
		{
			float target = (powered ? 1f : 0f);
			if (value != target)
			{
				float dir = Mathf.Sign(target - value);
				// Clamp01 stops the step at the target: from 0.98 with a step of 0.05, value
				// becomes 1, and the equality check then ends the motion.
				value = Mathf.Clamp01(value + dir * speed * _deltaTime);
			}
		}
		else if (mode == AnalogMode.PingPongLinear)
		{
			if (powered)
			{
				// loopTarget starts at 0, and the target flips whenever value lands exactly on it,
				// so powered motion bounces between 0 and 1.
				if (value != loopTarget)
				{
					float dir = Mathf.Sign(loopTarget - value);
					value = Mathf.Clamp01(value + dir * speed * _deltaTime);
				}
				else
					loopTarget = 1-loopTarget;
			}
		}
		else if (mode == AnalogMode.OneLinear)
		{
			if (powered)
			{
				loopTarget = 1;
				if (value != loopTarget)
				{
					float dir = Mathf.Sign(loopTarget - value);
					value = Mathf.Clamp01(value + dir * speed * _deltaTime);
				}
			}
		}
		else if (mode == AnalogMode.ZeroLinear)
		{
			if (powered)
			{
				loopTarget = 0;
				if (value != loopTarget)
				{
					float dir = Mathf.Sign(loopTarget - value);
					value = Mathf.Clamp01(value + dir * speed * _deltaTime);
				}
			}
		}
        else if (mode == AnalogMode.PingPong)
        {
            if (powered)
            {
                value = Mathf.Lerp(value, loopTarget, speed * _deltaTime);
                // Lerp does not land exactly on the target, so within loopThreshold the value is
                // snapped and the target flipped.
                if (Mathf.Abs(value - loopTarget) <= loopThreshold)
                {
                    value = loopTarget;
                    loopTarget = 1-loopTarget;
                }
            }
        }
        else if (mode == AnalogMode.Circular)
        {
            if (powered)
            {
                internalValue += speed * _deltaTime;
                // The cosine of the accumulated phase is mapped into 0..1, starting at 1 when
                // internalValue is 0.
                value = 0.5f+0.5f*Mathf.Cos(internalValue);
            }
        }
    }
	
    public void ReloadPower ()
    {
        if (mode == AnalogMode.None)
        {
            // Nothing changes here
        }
		else if (mode == AnalogMode.Smoothen)
		{
			value = (powered ? 1f : 0f);
		}
		else if (mode == AnalogMode.Linear)
		{
			value = (powered ? 1f : 0f);
		}
		else if (mode == AnalogMode.PingPongLinear)
		{
		}
		else if (mode == AnalogMode.OneLinear)
		{
			if (powered)
				value = 1;
		}
		else if (mode == AnalogMode.ZeroLinear)
		{
			if (powered)
				value = 0;
		}
        else if (mode == AnalogMode.PingPong)
        {
        }
        else if (mode == AnalogMode.Circular)
        {
        }
        SendMessage("DidReloadPower", SendMessageOptions.DontRequireReceiver);
    }

    public void OnPowered (GameObject sender) { powered = true; }
    public void OnUnpowered (GameObject sender) { powered = false; }
	
}
