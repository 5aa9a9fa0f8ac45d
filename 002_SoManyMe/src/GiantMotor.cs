/*
 * Variant of CharacterMotor whose Translate works only in world X and Y. It checks side walls
 * against the round outline of the feet, so each side row allows only the circle's width at that
 * height instead of a flat radius. Left and right overlaps collect in xLeftHit and xRightHit and
 * are applied once, after all rows. Floor, slip, platform and squeeze handling follow the base
 * class steps, while the ceiling pass also hits additionalCollisionCeilingMask through
 * LinecastCeiling. Because this Translate overrides the virtual one, the base Move reaches it
 * whenever no vectorFloor is set.
 */
using UnityEngine;

/// <summary>
/// 该角色控制器新增如下两点：
/// 1. 在人物移动时，防止卡到地面网格缝隙
/// 2. 在人物移动顶部时，防止挤入顶部缝隙
/// </summary>
public class GiantMotor : CharacterMotor
{
    /// <summary>
    /// Extra layers seen only by the ceiling rays, on top of collisionMask.
    /// </summary>
    public LayerMask additionalCollisionCeilingMask;

    /// <summary>
    /// 射线碰撞
    /// </summary>
    public bool LinecastCeiling(Vector3 center, Vector3 direction, float length)
    {
        // Like Linecast but against both masks; the result also lands in lastLinecastHit.
        if (Physics.Raycast(center, direction, out lastLinecastHit, length,
            collisionMask | additionalCollisionCeilingMask))
        {
            if (debug)
            {
                Debug.DrawLine(center, center + direction * lastLinecastHit.distance, Color.red);
            }

            return true;
        }
        else
        {
            if (debug)
            {
                Debug.DrawLine(center, center + direction * length, Color.green);
            }

            return false;
        }
    }

    /// <summary>
    /// Same half-chord formula as BoundHeight, used sideways: given radius − h, it returns the
    /// circle's half width at height h above the feet. Radius 1, h 0.25: sqrt(1 − 0.5625) ≈ 0.661.
    /// </summary>
    protected float BoundWidth(float x)
    {
        if (x >= radius)
        {
            return 0.0f;
        }

        if (x <= -radius)
        {
            return 0.0f;
        }

        return Mathf.Sqrt(mSquaredRadius - x * x);
    }

    /// <summary>
    /// 平移角色
    /// </summary>
    public override void Translate(Vector3 direction, float length, bool useRotation)
    {
        // Flips a negative length as Move does, so direct calls get the same treatment.
        if (length < 0.0f)
        {
            direction *= -1.0f;
            length = -length;
        }

        Vector3 bodyDown;
        Vector3 bodyLeft;

        // Axes are fixed to world directions.
        Vector3 bodyUp = Vector3.up;
        Vector3 bodyRight = Vector3.right;
        bodyDown = Vector3.down;
        bodyLeft = Vector3.left;

        if (direction.y > 0.0f && length > 0)
        {
            mAirTime = Time.time + 0.05f;
        }

        Vector3 fromCenter = body.position;
        Vector3 toCenter = fromCenter;

        //检测从中线移动的向量
        if (continuous && length > 0.0f)
        {
            Vector3 point = toCenter + mHalfRadius * bodyUp;

            if (Linecast(point - direction * skin, direction, length + skin))
            {
                length = lastLinecastHit.distance - skin;
            }
        }

        //中线终点
        Vector3 distance = toCenter + direction * length;

        Vector3 normal = distance - gridOrigin;

        float lastY = normal.y;
        // floorY is the first side row: the feet height inside the air window, the circle centre
        // otherwise, then snapped to the grid as in the base class.
        float floorY = lastY;

        //计算天花板检测的最低端
        if (Time.time <= mAirTime)
        {
            floorY = lastY;
        }
        else
        {
            floorY = lastY + radius;
        }

        //最顶部坐标偏移
        float headY = lastY + height;


        floorY = Mathf.Ceil(floorY / sideGrid) * sideGrid + mHalfSideGrid + castOffset.y;

        mLastCollisionFlag = 0;

        if (floorY > headY)
        {
            floorY = headY;
        }

        // Most negative left and right overlaps found by the rows; zero means none.
        float xLeftHit = 0.0f;
        float xRightHit = 0.0f;

        Vector3 fromCenter2 = distance;

        for (float i = floorY; i <= headY; i += sideGrid)
        {
            float gridY = i - lastY;
            Vector3 gridPoint = fromCenter2;

            // !!! 人站在缝隙里会导致这个为负数
            float halfChunk = gridY - mHalfSideGrid;
            // halfChunk and halfChunk2 are the bottom and top of this row's cell above the feet.
            // The allowed half width at each edge is zero at or below the feet, the circle's width
            // below the centre, and radius from the centre up.
            float halfChunk2 = gridY + mHalfSideGrid;

            float halfChunkPower = radius;
            float halfChunkPower2 = radius;

            if (halfChunk2 <= 0)
            {
                halfChunkPower = 0;
            }
            else if (halfChunk2 < radius)
            {
                halfChunkPower = BoundWidth(radius - halfChunk2);
            }

            if (halfChunk <= 0)
            {
                halfChunkPower2 = 0;
            }
            else if (halfChunk < radius)
            {
                halfChunkPower2 = BoundWidth(radius - halfChunk);
            }

            // A left hit counts only if dis is less than the width at either cell edge, and each
            // shortfall goes into xLeftHit. Radius 1, cell 0.25–0.75: widths 0.661 and 0.968; dis
            // 0.8 gives 0.8 − 0.968 = −0.168.
            if (Linecast(gridPoint + bodyUp * gridY + bodyRight * skin, bodyLeft, mSkinAndRadius))
            {
                float dis = lastLinecastHit.distance - skin;

                if (halfChunk < radius)
                {
                    if (dis < halfChunkPower || dis < halfChunkPower2)
                    {
                        mLastCollisionFlag |= COLLIDE_LEFT;
                    }

                    if (dis < halfChunkPower)
                    {
                        xLeftHit = Mathf.Min(xLeftHit, dis - halfChunkPower);
                    }

                    if (dis < halfChunkPower2)
                    {
                        xLeftHit = Mathf.Min(xLeftHit, dis - halfChunkPower2);
                    }
                }
                else
                {
                    // Rows whose bottom is at or above the circle centre measure against the full
                    // radius.
                    mLastCollisionFlag |= COLLIDE_LEFT;
                    xLeftHit = Mathf.Min(xLeftHit, dis - radius);
                }
            }

            if (Linecast(gridPoint + bodyUp * gridY + bodyLeft * skin, bodyRight, mSkinAndRadius))
            {
                float dis = lastLinecastHit.distance - skin;

                if (halfChunk < radius)
                {
                    if (dis >= halfChunkPower && dis >= halfChunkPower2)
                    {
                        // continue moves on to the next row, so the both-sides check below is not
                        // reached for this row.
                        continue;
                    }

                    mLastCollisionFlag |= COLLIDE_RIGHT;

                    if (dis < halfChunkPower)
                    {
                        xRightHit = Mathf.Min(xRightHit, dis - halfChunkPower);
                    }

                    if (dis < halfChunkPower2)
                    {
                        xRightHit = Mathf.Min(xRightHit, dis - halfChunkPower2);
                    }
                }
                else
                {
                    mLastCollisionFlag |= COLLIDE_RIGHT;
                    xRightHit = Mathf.Min(xRightHit, dis - radius);
                }
            }

            // Walls pressing on both sides stop the scan.
            if (xLeftHit < 0 && xRightHit < 0)
            {
                break;
            }
        }

        // On both sides X is left alone; on one side X shifts away from it by the overlap, e.g.
        // xLeftHit −0.168 moves it right by 0.168.
        if (xLeftHit < 0 && xRightHit < 0)
        {
        }
        else if (xLeftHit < 0)
        {
            distance.x -= xLeftHit;
        }
        else if (xRightHit < 0)
        {
            distance.x += xRightHit;
        }

        // toCenter keeps the start height with the side-resolved X, as a squeeze fallback.
        toCenter.x = distance.x;

        normal = distance - gridOrigin;

        float newY = normal.x;
        float minFloor = 0.0f;


        Vector3 origin = distance + mSkinAndRadius * bodyUp;


        bool collideSame = false;

        Collider floorCollider1 = null, floorCollider2 = null, floorCollider3 = null;
        Collider ceilingCollider = null;

        bool getAttribute = false;
        bool used = false;

        Collider lastPlatform = mLastPlatform;


        //检测中线的地板碰撞
        if (Linecast(origin, bodyDown, mSkinAndRadius + 0.5f))
        {
            // The centre ray ends 0.5 below the feet and lifts the body when the floor is within
            // 0.5 of the circle centre.
            float minY = lastLinecastHit.distance - skin;

            minFloor = Mathf.Min(minFloor, minY - 0.5f);

            mLastPlatform = lastLinecastHit.collider;
            floorCollider1 = mLastPlatform;

            if (floorCollider1 == lastPlatform)
            {
                collideSame = true;
            }

            if (!getAttribute && IsAttributedLayer(floorCollider1.gameObject.layer))
            {
                floorCollider2 = floorCollider1;
                getAttribute = true;
            }
        }

        //从地面网格上取X轴的最左跟最右的坐标值
        float minX = newY - radius;
        float maxX = newY + radius + mHalfFloorGrid;

        minX = Mathf.Floor(minX / floorGrid) * floorGrid + mHalfFloorGrid;

        bool fromLeft = false;
        bool fromRight = false;

        //遍历网格
        for (float i = minX; i < maxX; i += floorGrid)
        {
            float x = i - newY;

            if (x + mHalfFloorGrid <= -radius)
            {
                continue;
            }        

            if (Linecast(origin + x * bodyRight, bodyDown, mSkinAndRadius))
            {
                float y = lastLinecastHit.distance - skin;

                float minGridX = x - mHalfFloorGrid;
                float maxGridX = x + mHalfFloorGrid;

                float minHeight = BoundHeight(minGridX);
                float maxHeight = BoundHeight(maxGridX);

                mLastPlatform = lastLinecastHit.collider;
                floorCollider3 = mLastPlatform;

                if (floorCollider3 == lastPlatform)
                {
                    collideSame = true;
                }

                if (!getAttribute && IsAttributedLayer(floorCollider3.gameObject.layer))
                {
                    floorCollider2 = floorCollider3;
                    getAttribute = true;
                }

                //下面检测左右梯形碰撞偏移的距离
                if (y < minHeight || y < maxHeight)
                {
                    if (y < minHeight)
                    {
                        // As in CheckVertical, an overlapping edge inside ±slipRadius marks
                        // neither side.
                        if (minGridX < -slipRadius)
                        {
                            fromLeft = true;
                        }
                        else if (minGridX > slipRadius)
                        {
                            fromRight = true;
                        }

                        minFloor = Mathf.Min(minFloor, y - minHeight);
                    }

                    if (y < maxHeight)
                    {
                        if (maxGridX < -slipRadius)
                        {
                            fromLeft = true;
                        }
                        else if (maxGridX > slipRadius)
                        {
                            fromRight = true;
                        }

                        minFloor = Mathf.Min(minFloor, y - maxHeight);
                    }
                }
            }
        }

        if (fromLeft && fromRight)
        {
            mLastSlipDirection = 0;
        }
        else if (fromLeft)
        {
            mLastSlipDirection = 1;
        }
        else if (fromRight)
        {
            mLastSlipDirection = 2;
        }
        else
        {
            mLastSlipDirection = 0;
        }

        //轨迹置为处理过的结果
        if (minFloor < 0.0f)
        {
            distance += minFloor * bodyDown;
            mLastCollisionFlag |= COLLIDE_BOTTOM;
        }

        //设置Floor平台
        if (getAttribute)
        {
            // The platform is chosen here, before the ceiling pass.
            mLastPlatform = floorCollider2;
        }
        else if (collideSame && lastPlatform != null)
        {
            mLastPlatform = lastPlatform;
        }

        //天花板检测，跟地面网格检测的方式差不多
        Vector3 lowerDistance = distance;
        normal = distance - gridOrigin;

        newY = normal.x;

        minX = newY - radius;
        maxX = newY + radius + mHalfCeilingGrid;

        minX = Mathf.Floor(minX / ceilingGrid) * ceilingGrid + mHalfCeilingGrid;

        minFloor = 0.0f;
        origin = distance + (height / 2.0f - skin) * bodyUp;

        for (float i = minX; i < maxX; i += ceilingGrid)
        {
            float x = i - newY;

            if (x + mHalfCeilingGrid <= -radius)
            {
                continue;
            }

            // Ceiling rays use LinecastCeiling, so layers in additionalCollisionCeilingMask can
            // also push the head down; attributed hits follow the base rules.
            if (LinecastCeiling(origin + x * bodyRight, bodyUp, mSkinAndHalfHeight))
            {
                float y = lastLinecastHit.distance - mSkinAndHalfHeight;

                ceilingCollider = lastLinecastHit.collider;

                if (IsAttributedLayer(ceilingCollider.gameObject.layer))
                {
                    used = true;

                    if (Mathf.Abs(x) >= mHalfRadius)
                    {
                        continue;
                    }
                }

                minFloor = Mathf.Min(minFloor, y);
            }
        }

        //碰撞处理
        if (minFloor < 0.0f)
        {
            distance += minFloor * bodyUp;
            mLastCollisionFlag |= COLLIDE_TOP;

            // A fallback ray from the start height finds a floor passed through during the ceiling
            // push and sets bottom.
            if (distance.y < fromCenter.y && (mLastCollisionFlag & COLLIDE_BOTTOM) == 0)
            {
                if (Linecast(new Vector3(distance.x, fromCenter.y + skin, 0.0f), bodyDown, fromCenter.y - distance.y))
                {
                    mLastCollisionFlag |= COLLIDE_BOTTOM;
                    floorCollider3 = lastLinecastHit.collider;

                    if (floorCollider3 == lastPlatform)
                    {
                        collideSame = true;
                    }

                    //判断上面属性层，可以免去地面的左右判断
                    if (!getAttribute && IsAttributedLayer(floorCollider3.gameObject.layer))
                    {
                        floorCollider2 = floorCollider3;
                        getAttribute = true;
                    }
                }
            }
        }

        //v:用于存储没有挤压其他物体的情况
        Vector3 middle = distance;

        //碰撞挤压处理
        if ((mLastCollisionFlag & COLLIDE_TOP) > 0 && (mLastCollisionFlag & COLLIDE_BOTTOM) > 0)
        {
            // Squeeze choice matches the base class.
            if (getAttribute && used)
            {
                distance = toCenter;
            }
            else if (getAttribute)
            {
                distance = middle;
            }
            else if (used)
            {
                distance = lowerDistance;
            }
            else
            {
                distance = toCenter;
            }
        }

        // Final position; collision bits, slip direction and platform are already set.
        body.position = distance;
    }

    /// <summary>
    /// Gizmos OnDrawGizmos()
    /// </summary>
    public void OnDrawGizmos()
    {
        // Same shape as the base gizmo, but drawn in world axes unless useRotation is set.
        Vector3 pos = transform.position;

        Vector3 up = Vector3.up;
        Vector3 right = Vector3.right;

        if (useRotation)
        {
            up = transform.up;
            right = transform.right;
        }

        Gizmos.DrawWireSphere(pos + up * radius, radius);

        Gizmos.DrawLine(pos + up * radius + right * radius, pos + up * height + right * radius);
        Gizmos.DrawLine(pos + up * height + right * radius, pos + up * height - right * radius);
        Gizmos.DrawLine(pos + up * height - right * radius, pos + up * radius - right * radius);

        Gizmos.DrawLine(pos + up * 0.1f + right * slipRadius, pos - up * 0.1f + right * slipRadius);
        Gizmos.DrawLine(pos + up * 0.1f - right * slipRadius, pos - up * 0.1f - right * slipRadius);
    }
}
