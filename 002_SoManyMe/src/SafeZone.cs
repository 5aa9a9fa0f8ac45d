/*
 * Component holding only a UIStretch reference, with no behaviour of its own.
 */
using UnityEngine;

public class SafeZone : MonoBehaviour {
	public UIStretch strecher;
}
