using UnityEngine;

public class UnstableStone : Stone {
	public Animation clip;
  public float explodeRadius;
  public LayerMask explodeMask;

  public override int family {
    get {
      return Family.UNSTABLE_STONE;
    }
  }


	public override void OnRegister () {
		base.OnRegister();

		clip.Play("solid");
	}


	/// <summary>
	/// Every Agent inside explodeRadius is hit before the explosion spawns and the base breaks the
	/// stone.
	/// </summary>
	public override void Unfreeze () {
    // Look for an Agent within range, to trigger our Unfreeze behavior
    Vector3 point = body.position;
    Collider[] colliders = Physics.OverlapSphere(point, explodeRadius, (int)explodeMask);
    // Colliders without an Agent component are skipped, so the mask alone does not decide who is
    // hit.
    for (int a = colliders.Length-1; a >= 0; a--) {
      GameObject gameObject = colliders[a].gameObject;
      Agent agent = gameObject.GetComponent<Agent>();
      if (agent == null) {
        continue;
      }

      // Found an agent that's in our radius
      agent.OnHitStoneExplosion(this);
    }

    // Spawn an explosion
    World.current.SpawnAgent(Family.FX_UNSTABLE_STONE_BOMB, body.position, Quaternion.identity);

    base.Unfreeze();
	}

  void OnDrawGizmosSelected () {
    Gizmos.color = Color.red;
    Gizmos.DrawWireSphere(transform.position, explodeRadius);
  }
}
