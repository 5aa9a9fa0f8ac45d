// Stand-in for NGUI (Tasharen Entertainment): springs a panel to a position. Plain: the object is put there at once.
using UnityEngine;

public class SpringPanel : MonoBehaviour {
	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength) {
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) {
			sp = go.AddComponent<SpringPanel>();
		}
		go.transform.localPosition = pos;
		return sp;
	}
}
