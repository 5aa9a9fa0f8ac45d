// Stand-in for NGUI (Tasharen Entertainment): a text input field. It does not read the keyboard; Submit hands its text to onSubmit.
using System;
using UnityEngine;

public class UIInput : MonoBehaviour {
	public delegate void OnSubmit(string inputString);

	public UILabel label;
	public string text = "";
	[NonSerialized] public OnSubmit onSubmit;

	/// What Return does in the field: the text goes to onSubmit.
	public void Submit() {
		if (onSubmit != null) {
			onSubmit(text);
		}
	}
}
