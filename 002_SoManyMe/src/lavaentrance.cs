/*
 * Gives each gate its own open animation state from the shared Animation during Awake.
 */
using UnityEngine;

public class LavaEntrance : MonoBehaviour {
    public Animation clip;
    public LavaEntranceGate gate1;
    public LavaEntranceGate gate2;

    void Awake() {
        ReloadClip();
    }

    void ReloadClip() {
        gate1.openClip = clip["open1"];
        gate1.openClip.layer = 2;
        // Speed -1 plays toward the closed end, ClampForever holds the last pose, and the mixing
        // transform limits the clip to this gate's root.
        gate1.openClip.speed = -1f;
        gate1.openClip.wrapMode = WrapMode.ClampForever;
        gate1.openClip.AddMixingTransform(gate1.root);

        gate2.openClip = clip["open2"];
        gate2.openClip.layer = 2;
        gate2.openClip.speed = -1f;
        gate2.openClip.wrapMode = WrapMode.ClampForever;
        gate2.openClip.AddMixingTransform(gate2.root);
    }
}
