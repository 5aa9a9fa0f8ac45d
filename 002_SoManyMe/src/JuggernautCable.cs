using UnityEngine;

/**
 * Capsule receiver to crate for collapsing reset
 */
public class JuggernautCable : Agent
{
    /**
     * Colliders attached to it
     */
    public Collider boxCollider;

    /**
     * Plane that contains the color
     */
    public GameObject plane;
    public JuggernautBattleScene battleScene;

    public override int family
    {
        // Family id 207 is the type code this agent reports.
        get { return Family.JUGGERNAUT_CABLE; }
    }

    /**
     * Report bullet hits to the battle scene
     */
    public override void OnHitTrooperBullet(Agent sender)
    {
        // The battle scene decides which crate drops and applies the half-second debounce.
        battleScene.OnBulletHitJuggernautCable(this);
    }

    /**
     * Rockets are ignored
     */
    public override void OnHitRocket(Agent rocket, Vector3 hitPoint)
    {
    }

    /**
     * Turn collider on /off
     */
    public void SetColliderEnabled(bool value)
    {
        boxCollider.enabled = value;
    }

    /**
     * Show / hide normal view after threat
     */
    public void SetVisibled(bool value)
    {
        SMMTools.SetActive(plane, value);
    }
}
