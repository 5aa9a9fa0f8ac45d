/*
 * Calls the native add export of the WaterSurface plugin, logging one sum on Start and labelling
 * another sum each GUI pass.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class WaterSurface : MonoBehaviour
{
    [DllImport("WaterSurface")]
    private static extern float add(float x, float y);

    void Start()
    {
        Debug.Log(add(11f, 33f));
    }

    void OnGUI()
    {
        GUILayout.Label(add(11f, 22f).ToString());
    }
}
