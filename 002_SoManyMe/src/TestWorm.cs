/*
 * While the trigger is touched, pushes every fargo right at hitSpeed; each OnTriggerStay keeps hit
 * true for another 0.2 seconds.
 */
using UnityEngine;

public class TestWorm : MonoBehaviour
{
	public bool hit;
	public float hitSpeed = 6.0f;

	/// <summary>
	/// Starting at -10 keeps hit false until the first contact.
	/// </summary>
	private float hitTimer = -10;

	// -------------------------------------------------------
	private void Update()
	{
		hit = Time.time <= hitTimer;

		if (hit)
		{
			var fargos = World.current.mFargos;
			float delta = hitSpeed * Time.deltaTime;

			for (int i = fargos.Count - 1; i >= 0; --i)
			{
				fargos[i].motor.Move(Vector3.right, delta);
			}
		}
	}

	// -------------------------------------------------
	void OnTriggerStay(Collider collider)
	{
		hitTimer = Time.time + 0.2f;
	}
}
