/*
 * Opens or closes one gate by running its animation state forward or backward, and switches the
 * blocking object, foreground layer and extra objects to match.
 */
using UnityEngine;

public class LavaEntranceGate : MonoBehaviour {
    public Transform root;
    public AnimationState openClip;
    public GameObject block;
    public GameObject[] foregroundWhenOpen;
    public GameObject[] enableWhenOpen;
    public KeyTrigger keyTrigger;
    public Transform body;

    public void OpenGate() {
        // Clamped into the clip's range so the forward run starts from the closed pose.
        if (openClip.time < 0f) {
            openClip.time = 0f;
        }
        openClip.speed = 1f;
        openClip.enabled = true;
        openClip.weight = 1f;
        SMMTools.SetActive(block, false);
        for (int i = foregroundWhenOpen.Length - 1; i >= 0; i--) {
            // Layer 31 while the gate is open; Default when it is closed.
            foregroundWhenOpen[i].layer = 31;
        }
        for (int i = enableWhenOpen.Length - 1; i >= 0; i--) {
            SMMTools.SetActive(enableWhenOpen[i], true);
        }
    }

    public void CloseGate() {
        // Mirrors OpenGate: clamp to the clip's end, then play backward.
        if (openClip.time > openClip.length) {
            openClip.time = openClip.length;
        }
        openClip.speed = -1f;
        openClip.enabled = true;
        openClip.weight = 1f;
        SMMTools.SetActive(block, true);
        for (int i = foregroundWhenOpen.Length - 1; i >= 0; i--) {
            foregroundWhenOpen[i].layer = LayerMask.NameToLayer("Default");
        }
        for (int i = enableWhenOpen.Length - 1; i >= 0; i--) {
            SMMTools.SetActive(enableWhenOpen[i], false);
        }
    }
}
