// Stand-in for NGUI (Tasharen Entertainment): stretches a widget to a part of the screen. Nothing is laid out; it keeps its size.
using UnityEngine;

public class UIStretch : MonoBehaviour {
	public Vector2 relativeSize = Vector2.one;
}
