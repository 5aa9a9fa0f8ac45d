/*
 * Shows live input state in the GUI: the any-key flags, the connected joystick names, the
 * platform, and columns of twenty button states, one for the generic joystick and one for each of
 * joysticks 1 to 4.
 */
using UnityEngine;

public class TestGamepad : MonoBehaviour
{
    void OnGUI()
    {
        GUILayout.BeginVertical();

        GUILayout.Label("Input.anyKey: " + Input.anyKey);
        GUILayout.Label("Input.anyKeyDown: " + Input.anyKeyDown);

        string[] names = Input.GetJoystickNames();

        GUILayout.Label("Input.joystickNames: " + names.Length);
        for (int i = 0; i < names.Length; ++i)
        {
        	GUILayout.Label(" - " + names[i]);
        }

        GUILayout.Label("Application.platform: " + Application.platform);

        GUILayout.BeginHorizontal();

        GUILayout.BeginVertical();

        GUILayout.Label("Joystick:");

        for (int j = 0; j < 20; ++j)
        {
            string keyName = string.Format("JoystickButton{0}", j);
            // Enum.Parse throws on a name that KeyCode lacks, so the 0 to 19 range must stay
            // within Unity's joystick button codes.
            KeyCode keyCode = (KeyCode)System.Enum.Parse(typeof(KeyCode), keyName);

            GUILayout.Label(" - Button" + j + ": " + Input.GetKey(keyCode));
        }

        GUILayout.EndVertical();

        for (int i = 1; i <= 4; ++i)
        {
            GUILayout.BeginVertical();

            GUILayout.Label("Joystick" + i + ":");

            for (int j = 0; j < 20; ++j)
            {
                // For example, i = 2 and j = 5 give Joystick2Button5.
                string keyName = string.Format("Joystick{0}Button{1}", i, j);
                KeyCode keyCode = (KeyCode)System.Enum.Parse(typeof(KeyCode), keyName);

                GUILayout.Label(" - Button" + j + ": " + Input.GetKey(keyCode));
            }

            GUILayout.EndVertical();
        }

        GUILayout.EndHorizontal();

        GUILayout.EndVertical();
    }
}
