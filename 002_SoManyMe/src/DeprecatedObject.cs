/*
 * Marks an object as deprecated: logs a warning when it wakes, and in the editor draws a red bar
 * from the object down to y = -10 with an icon at its foot.
 */
using UnityEngine;

[AddComponentMenu("So Many Me/Deprecated Object")]
public class DeprecatedObject : MonoBehaviour
{
	void Awake()
	{
		Debug.LogWarning("deprecated:object ", gameObject);
	}
	
	void OnDrawGizmos()
	{
		Color color = Color.red;
		Vector3 from = transform.position;
		Vector3 to = transform.position;
		to.y = -10;
     	Gizmos.color = color;
		Gizmos.DrawIcon(to, "forbidden");
		color.a = 0.5f;
		Gizmos.color = color;
		Gizmos.DrawCube((from + to)/2, new Vector3(0.3f, Mathf.Abs(from.y - to.y), 0.5f));
	}
}
