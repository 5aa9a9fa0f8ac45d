/*
 * Keeps a fan's animation and wind emission in step with a `Device` value, treating 1 or more as
 * on.
 */
using UnityEngine;

public class WindFan : MonoBehaviour
{
    public Device device;
    public Wind wind;
    public Animation clip;

    void Awake()
    {
        device.OnDeviceValueChanged += OnDeviceValueChanged;
    }
    
    void OnEnable()
    {
        // On enable only the animation is synced to the device; wind emission changes only when
        // the value changes.
        if (device.value >= 1.0f) 
            clip.Play("windy_fan_on");
        else
            clip.Play("windy_fan_off");
    }

    void OnDeviceValueChanged(float value)
    {
        if (value >= 1.0f)
        {
            clip.Play("windy_fan_on");
            wind.StartEmit();
        }
        else
        {
            clip.Play("windy_fan_off");
            wind.StopEmit();
        }
    }

    void OnDrawGizmos()
    {
        if (wind == null)
        {
            Color c = Color.red;
            c.a = 0.5f;
            Gizmos.color = c;
            // When no wind is assigned, the editor draws a half-transparent red 3.5 by 3 box
            // centred 1.5 units above the fan.
            Gizmos.DrawCube(transform.position + 1.5f*Vector3.up, new Vector3(3.5f, 3f, 0));
        }
    }
}
