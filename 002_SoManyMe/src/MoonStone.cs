using UnityEngine;

/// <summary>
/// Stone cast by a leader with the unstable body: a small moon that is kept in the world's moon
/// list while registered, and that troopers inside its radius take as their target.
/// </summary>
public class MoonStone : Stone
{
	public Animation clip;
	public float radius = 4f;
	private float mSquaredRadius;

	public override int family
	{
		get { return Family.MOON_STONE; }
	}

	public override void Awake()
	{
		base.Awake();
		ReloadData();
	}

	/// <summary>
	/// Squared radius avoids a square root per point test; call after changing radius.
	/// </summary>
	public void ReloadData()
	{
		mSquaredRadius = radius * radius;
	}

	public bool IsInRadius(Vector3 point)
	{
		return (point - body.position).sqrMagnitude <= mSquaredRadius;
	}

	public override void OnRegister()
	{
		base.OnRegister();
		World.current.AddMoon(this);

		if (clip != null)
		{
			clip.Play("solid");
			clip.PlayQueued("idle");
		}
	}

	public override void OnUnregister()
	{
		World.current.RemoveMoon(this);
		base.OnUnregister();
	}

	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(transform.position, radius);
	}
}
