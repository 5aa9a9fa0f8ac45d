/*
 * Combines two devices into one battery: whenever either reports a change, each counts as on only
 * at full value 1, and the OR or AND of the two powers the battery.
 */
using UnityEngine;

public class LogicGate : MonoBehaviour
{
	public Device a;
	public Device b;
	public enum Operation
	{
		OR,
		AND,
	}
	public Operation operation;
	public Battery battery;
	
	void Awake()
	{
		// Assignment replaces any other listener already on these devices.
		a.OnDeviceValueChanged = ReloadValue;
		b.OnDeviceValueChanged = ReloadValue;
	}
	
	void ReloadValue(float v)
	{
		bool va = a.value >= 1;
		bool vb = b.value >= 1;
		if(operation == Operation.OR)
		{
			battery.SetPower(va || vb);
		}
		else if(operation == Operation.AND)
		{
			battery.SetPower(va && vb);
		}
	}
}
