/*
 * Holds inspector-assigned references for a scene interaction, namely a focus target, keycard and
 * devil objects, two sound effects and three transforms, and defines no methods of its own.
 */
using UnityEngine;
public class DevilAwakeChat : MonoBehaviour {
    /********** CONSTANTS **********/
    public bool debug = false;
    /********** VARIABLES **********/
    public Transform focusTarget;
    /********** OBJECTS **********/
    public GameObject keycard;
    public GameObject devil;
    /********** SOUNDS **********/
    public SoundEffect firstTimeActivateSound;
    public SoundEffect appearSound;
    
    
    /********** TRANSFORMS **********/
    public Transform altar;
    public Transform filoPoint;
    public Transform altarTarget;
}
