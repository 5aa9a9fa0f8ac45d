/*
 * Holds inspector-set references only: a debug flag, a focus transform, an egg object and an item
 * point.
 */
using UnityEngine;
public class QuarkCrystalChat : MonoBehaviour {
    /********** CONSTANTS **********/
    public bool debug = false;
    /********** VARIABLES **********/
    public Transform focusTarget;
    /********** OBJECTS **********/
    public GameObject egg;
    public Transform itemPoint;
}
