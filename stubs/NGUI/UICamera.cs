// Stand-in for NGUI (Tasharen Entertainment): the UI event camera. Nothing is hovered or hit unless the host sets it.
using UnityEngine;

public class UICamera : MonoBehaviour {
	public static GameObject hoveredObject;
	public static RaycastHit lastHit;
}
