/*
 * A lever that toggles a Battery's power on each button press, playing a sound and crossfading the
 * lever animation. It starts switched off and, when resettable, is switched off again on level
 * reset. The gizmo draws a red cube when the battery has neither output assigned.
 */
using UnityEngine;

public class FloorSwitch : MonoBehaviour, IResettable {

	public Battery battery;

	public ButtonTrigger trigger;

	public SFXSet sound;

	public Animation clip;

	private bool mValue;

	public SFX toggleSound;

	public bool resettable = true;

	void Awake()
	{
		trigger.mOnPressButton = OnPressButton;

		if (resettable)
		{
			World.current.AddResettable(this);
		}

		SetSwitch(mValue);
	}

	public void OnPressButton()
	{
		sound.Play(toggleSound);
		sound.RemoveAllSources(1);

		if (mValue)
		{
			SetSwitch(false);
		}
		else
		{
			SetSwitch(true);
		}
	}

	public void OnResetLevel()
	{
		SetSwitch(false);
	}

	private void SetSwitch(bool value)
	{
		battery.SetPower(value);

		mValue = value;
		
		if (mValue)
		{
			clip.CrossFade("PUZ_lever_right");
		}
		else
		{
			clip.CrossFade("PUZ_lever_left");
		}
	}

	private void OnDrawGizmos()
	{
		if (battery == null)
			return;
		
		if (battery.output == null && battery.negativeOutput == null)
		{
			Color o = Color.red;
			o.a = 0.5f;
			Gizmos.color = o;
			Gizmos.DrawCube(transform.position + 0.5f * Vector3.up, new Vector3(1f, 1f, 1f));
		}
	}
}
