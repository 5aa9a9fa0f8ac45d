/*
 * Reports the TANKIE family and hands every rocket hit on to the linked Tankie.
 */
using UnityEngine;

public class TankieHead : Agent
{
    public override int family
    {
        get
        {
            return Family.TANKIE;
        }
    }

    public Tankie tankie;

    public override void OnHitRocket(Agent rocket, Vector3 hitPoint)
    {
        tankie.OnHitRocket(rocket, hitPoint);
    }
}
