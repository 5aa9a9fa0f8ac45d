/*
 * Stores two inspector-assigned focus transforms and defines no behaviour.
 */
using UnityEngine;
public class SillyChat : MonoBehaviour {
    public Transform focusTarget1;
    public Transform focusTarget2;
}
