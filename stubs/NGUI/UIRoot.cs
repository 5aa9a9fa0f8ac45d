// Stand-in for NGUI (Tasharen Entertainment): the root of the UI. Its height in UI units is a plain setting.
using UnityEngine;

public class UIRoot : MonoBehaviour {
	public int activeHeight = 720;
}
