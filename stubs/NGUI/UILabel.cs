// Stand-in for NGUI (Tasharen Entertainment): a text label. Nothing is drawn; an active label prints its text to the console when the text changes and when it becomes active; a null text leaves the text as it is.
using System;
using System.Text.RegularExpressions;
using UnityEngine;

public class UILabel : UIWidget {
	public int lineWidth;
	[SerializeField] string mText = "";

	public string text {
		get { return mText; }
		set {
			if (value == null || value == mText) {
				return;
			}
			mText = value;
			if (mAwoken && enabled && gameObject.activeInHierarchy) {
				Console.WriteLine(mText);
			}
		}
	}

	/// Size of the printed text in units of the font size (the label's scale): each glyph is half as wide as it is high,
	/// colour codes such as [ff9900] and [-] take no room, one unit a line. lineWidth is kept but does not wrap.
	public Vector2 relativeSize {
		get {
			string[] lines = Regex.Replace(mText, @"\[([0-9a-fA-F]{6}|-)\]", "").Split('\n');
			int longest = 0;
			foreach (string line in lines) {
				longest = Math.Max(longest, line.Length);
			}
			return new Vector2(longest * 0.5f, lines.Length);
		}
	}

	void OnEnable() {
		if (mText.Length > 0) {
			Console.WriteLine(mText);
		}
	}
}
