// Stand-in for NGUI (Tasharen Entertainment): a button. The game only holds references to it.
using UnityEngine;

public class UIButton : MonoBehaviour {
}
