/*
 * Forwards animation event calls for step and bite sounds to the hound.
 */
using UnityEngine;

public class HoundAnimation : MonoBehaviour {

    public Hound hound;

    public void StepSound() {
        hound.StepSound();
    }

    public void BiteSound() {
        hound.BiteSound();
    }
}
