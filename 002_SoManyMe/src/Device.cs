/*
 * Holds a value in [0,1] driven by a powered flag in one of five modes, and reports each change
 * through OnDeviceValueChanged. Digital snaps to 0 or 1; Linear charges toward 1 while powered and
 * drains to 0 when not; PingPong oscillates while powered; OneLinear and ZeroLinear only ramp up
 * or down while powered. SetPower, Start, OnEnable and level reset all go through StartEngine,
 * which starts no coroutine while mIsRunning shows one active. The running coroutine reads powered
 * each frame.
 */
using UnityEngine;
using System.Collections;

public class Device : MonoBehaviour, IResettable
{
	public bool resettable = true;
	[HideInInspector]
	public bool poweredOnAwake;
	[HideInInspector]
	public float value;
	public enum DeviceMode
	{
		Digital,
		Linear,
		PingPong,
		OneLinear,
		ZeroLinear,
	}
	public DeviceMode mode = DeviceMode.Linear;
	public float chargeSpeed = 1.0f;
	[HideInInspector]
	public bool powered;
	/// <summary>
	/// PingPong direction: 0 rising, 1 falling; kept between runs.
	/// </summary>
	byte mState;
	[HideInInspector]
	public float initialValue;
	[HideInInspector]
	public bool useBattery;
	bool mStarted;
	/// <summary>
	/// Count of running power coroutines; reset to 0 wherever coroutines are stopped, since their
	/// decrements will never run.
	/// </summary>
	int mIsRunning;
	
	void Awake()
	{
		if(resettable)
			World.current.AddResettable(this);
	}
	void Start()
	{
		// Battery-fed devices keep the power their battery set.
		if(!useBattery)
			powered = poweredOnAwake;
		mStarted = true;
		StartEngine();
	}
	
	void OnEnable()
	{
		// Skips the first enable, which comes before Start; later enables restart the engine that
		// OnDisable stopped.
		if(mStarted)
			StartEngine();
	}
	
	void OnDisable()
	{
		StopAllCoroutines();
		mIsRunning = 0;
	}
	
	public delegate void ValueChangedDelegate(float value);
	public ValueChangedDelegate OnDeviceValueChanged;
	
	public void OnResetLevel()
	{
		StopAllCoroutines();
		mIsRunning = 0;
		
		if(!useBattery)
			powered = poweredOnAwake;
		value = initialValue;
		NotifyValueChage(value);
		StartEngine();
	}
	
	public void SetPower(bool value)
	{
		powered = value;
		StartEngine();
	}
	
	void StartEngine()
	{
		if(mIsRunning > 0)
			return;
		// Digital needs no coroutine and updates the value at once.
		switch(mode)
		{
			case DeviceMode.Digital:
				value = powered ? 1 : 0;
				NotifyValueChage(value);
				return;
			case DeviceMode.Linear:
				StartCoroutineIfActive(LinearPower());
				return;
			case DeviceMode.PingPong:
				StartCoroutineIfActive(PingPongPower());
				return;
			case DeviceMode.OneLinear:
				StartCoroutineIfActive(OneLinearPower());
				return;
			case DeviceMode.ZeroLinear:
				StartCoroutineIfActive(ZeroLinearPower());
				return;
		}
	}
	
	public IEnumerator LinearPower()
	{
		mIsRunning++;
		while(true)
		{
			// At full charge the loop keeps yielding, so a later power loss is seen without a
			// restart.
			while(powered)
			{
				if(value < 1)
				{
					value = Mathf.Clamp01(value + chargeSpeed * Time.deltaTime);
					NotifyValueChage(value);
				}
				yield return null;
			}
			while(!powered)
			{
				value = Mathf.Clamp01(value - chargeSpeed * Time.deltaTime);
				NotifyValueChage(value);
				// Draining stops at 0. If power came back meanwhile, the outer loop resumes
				// charging; otherwise the coroutine ends.
				if(value <= 0)
					break;
				yield return null;
			}
			if(!powered)
				break;
			yield return null;
		}
		mIsRunning--;
	}
	
	public IEnumerator PingPongPower()
	{
		mIsRunning++;
		while(powered)
		{
			if(mState == 0)
			{
				// Example: chargeSpeed 1 sweeps from 0 to 1 in about one second each way.
				value = Mathf.Clamp01(value + chargeSpeed * Time.deltaTime);
				if(value >= 1)
					mState = 1;
			}
			else
			{
				value = Mathf.Clamp01(value - chargeSpeed * Time.deltaTime);
				if(value <= 0)
					mState = 0;
			}
			NotifyValueChage(value);
			yield return null;
		}
		mIsRunning--;
	}
	
	public IEnumerator OneLinearPower()
	{
		mIsRunning++;
		while(powered)
		{
			// Ends once full or unpowered; a later SetPower(true) at 1 starts the coroutine and it
			// exits at once.
			if(value >= 1)
				break;
			value = Mathf.Clamp01(value + chargeSpeed * Time.deltaTime);
			NotifyValueChage(value);
			yield return null;
		}
		mIsRunning--;
	}
	
	public IEnumerator ZeroLinearPower()
	{
		mIsRunning++;
		while(powered)
		{
			// Drains only while powered, the mirror of OneLinear.
			if(value <= 0)
				break;
			value = Mathf.Clamp01(value - chargeSpeed * Time.deltaTime);
			NotifyValueChage(value);
			yield return null;
		}
		mIsRunning--;
	}
	
	public void NotifyValueChage(float value)
	{
		if(OnDeviceValueChanged != null)
			OnDeviceValueChanged(value);
	}
	
	Coroutine StartCoroutineIfActive(IEnumerator enumerator)
	{
		// A coroutine cannot run on an inactive object, so null is returned; OnEnable starts the
		// engine later.
		if(!gameObject.activeSelf)
			return null;
		if(!gameObject.activeInHierarchy)
			return null;
		return StartCoroutine(enumerator);
	}
}
