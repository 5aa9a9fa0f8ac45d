/*
 * Stores inspector-assigned references for a scene interaction, namely a focus target, a keycard,
 * animations for a bonus outlet and door, two sound effects and two transforms, and defines no
 * methods.
 */
using UnityEngine;
public class TimeChamberChat : MonoBehaviour {
    /********** CONSTANTS **********/
    public bool debug = false;
    /********** VARIABLES **********/
    public Transform focusTarget;
    /********** OBJECTS **********/
    public GameObject keycard;
    public Animation bonusOutlet;
    public Animation bonusDoor;
    public object ambientSounds;
    /********** SOUNDS **********/
    public SoundEffect firstTimeActivatingSound;
    public SoundEffect doorOpenSound;
    
    
    /********** TRANSFORMS **********/
    public Transform clockPoint;
    public Transform filoPoint;
}
