// Stand-in for NGUI (Tasharen Entertainment): the widget base of labels and sprites. Nothing is drawn; a widget keeps its colour.
using UnityEngine;

public class UIWidget : MonoBehaviour {
	public Color color = Color.white;

	public float alpha {
		get { return color.a; }
		set { color.a = value; }
	}

	public virtual void MakePixelPerfect() {
	}
}
