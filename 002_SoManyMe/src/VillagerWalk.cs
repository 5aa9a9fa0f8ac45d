/*
 * Relays WalkSound calls to the parent Villager, which sounds only while walking.
 */
using UnityEngine;

public class VillagerWalk : MonoBehaviour {
    public Villager parent;

    public void WalkSound() {
        parent.PlayWalkSound();
    }
}
