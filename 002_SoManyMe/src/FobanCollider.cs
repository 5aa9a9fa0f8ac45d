using UnityEngine;

/**
 * @class FobanCollider
 * 飞龙的碰撞范围.
 */
public class FobanCollider : Agent
{
    /// <summary>
    /// 所属的飞龙
    /// </summary>
    public Foban foban;

    /// <summary>
    /// 设定是否需要碰撞火箭
    /// </summary>
    public bool hitRocket = false;

    /// <summary>
    /// 决定此Agent所属的Agent家族
    /// </summary>
    public override int family
    {
        get { return Family.FOBAN; }
    }

    /// <summary>
    /// 处理特定Weapon火箭的碰撞
    /// </summary>
    public override void OnHitRocket(Agent rocket, Vector3 hitPoint)
    {
        // Rockets reach the Foban only through colliders that have hitRocket set, so a collider
        // can be excluded from rocket hits.
        if (hitRocket)
        {
            foban.OnHitRocket(rocket, hitPoint);
        }
    }

    /// <summary>
    /// 处理碰撞事件
    /// </summary>
    /// <param name="collision"></param>
    public void OnCollisionEnter(Collision collision)
    {
        // This forwards the collision, so the Foban sees the event both from itself and from this
        // collider.
        foban.OnCollisionEnter(collision);
    }
}
