/*
 * Moves CharacterMotors along a side-on track of waypoints joined by arcs and straights, in one of
 * several states: on its floor line, between floor and ceiling, clinging to the ceiling on worms,
 * or floating free. Positions are encoded as a progress value: the index of the segment's later
 * waypoint × 100, plus 10, 20 or 30 for arc, straight or arc, plus a 0–1 fraction. The
 * Get*Progress and Get*Length methods convert that value to and from distance along the track,
 * floor or ceiling lines. GetRotation, GetPoint, GetFloor and GetCeiling turn it into world poses.
 * Move runs a state machine on motor.vectorState and motor.vectorData, and the Fargo log methods
 * record those states and replay them for followers.
 */
using UnityEngine;

public class WormTrack : VectorFloor
{
    /// <summary>
    /// Values stored in motor.vectorState; TryUpdateFargoLog also copies them into
    /// FargoLog.endVectorData.y, which is why other methods test y against 1 and 3.
    /// </summary>
    public const int STATE_FLOATING = 0;
    public const int STATE_ON_FLOOR = 1;
    public const int STATE_BELOW_CEILING = 2;
    public const int STATE_ON_WORM = 3;
    /// <summary>
    /// FOLLOWER is 10 and ON_WORM_STUCK is 4, so the values are not in declaration order; the code
    /// only ever compares them for equality.
    /// </summary>
    public const int STATE_FOLLOWER = 10;
    public const int STATE_ON_WORM_STUCK = 4;

    /// <summary>
    /// Scanned from last to first by FindWorm and TryApplyFargoLogToFollower; each worm covers the
    /// progress range between its endProgress and startProgress.
    /// </summary>
    public Worm[] worms;
    /// <summary>
    /// Must be ordered by ascending mMidPoint.x, since FindNearestSegment walks them by x; segment
    /// i runs from waypoints[i-1] to waypoints[i], so at least two are needed for any non-zero
    /// progress.
    /// </summary>
    public WormWaypoint[] waypoints;
    /// <summary>
    /// Distances along the track's right axis (rotation * Vector3.right) at which the ceiling and
    /// floor lines sit; Move treats distance ≤ floorOffset as on the floor and ≤ ceilingOffset as
    /// under the ceiling, so the ceiling band only exists when ceilingOffset exceeds floorOffset.
    /// </summary>
    public float ceilingOffset;
    public float floorOffset;

    /// <summary>
    /// Total lengths of the track, ceiling and floor lines; mLength bounds the worm-riding target
    /// in Move and sets how far the gizmo sampling runs.
    /// </summary>
    public float mLength;
    public float mCeilingLength;
    public float mFloorLength;

    /// <summary>
    /// Progress chosen by the latest TryGetFargoLogPoint call; TryApplyFargoLogToFollower reads it
    /// right after that call, so the two must run in that order.
    /// </summary>
    private float mLastFargoLogProgress;

    #region 对外方法

    public float GetLength()
    {
        return mLength;
    }

    public float GetFloorLength()
    {
        return mFloorLength;
    }

    public float GetCeilingLength()
    {
        return mCeilingLength;
    }

    /// <summary>
    /// Picks the segment whose waypoint mid points bracket point.x and returns the index of its
    /// later waypoint. Points left of the first waypoint get 1 and points right of the last get
    /// waypoints.Length - 1, so with at least two waypoints callers can read waypoints[i - 1] and
    /// waypoints[i]. With mid x values 0, 10 and 20, an x of 15 returns 2.
    /// </summary>
    private int FindNearestSegment(Vector3 point)
    {
        int waypoint_length = this.waypoints.Length;
        if (waypoint_length <= 0)
        {
            return 0;
        }
        float x = point.x;
        if (x < this.waypoints[0].mMidPoint.x)
        {
            return 1;
        }

        for (int i = 1; i < waypoint_length; i++)
        {
            WormWaypoint waypoint0 = this.waypoints[i - 1];
            WormWaypoint waypoint1 = this.waypoints[i];
            if (waypoint0.mMidPoint.x <= x && x <= waypoint1.mMidPoint.x)
            {
                return i;
            }
        }

        return waypoint_length - 1;
    }

    /// <summary>
    /// Projects the point onto the straight from waypoint0.mOutPoint to waypoint1.mInPoint to
    /// choose one of three sections, then measures the fraction along that straight or by angle
    /// around the relevant arc centre. On arcs the fraction is the angular gap from the arc's start
    /// angle over the sum of both gaps, so a point 30° past mMidDegree with 60° left to mOutDegree
    /// gives 0.33.
    /// </summary>
    public float FindNearestProgress(Vector3 point)
    {
        int waypoint_index = this.FindNearestSegment(point);
        WormWaypoint waypoint0 = this.waypoints[waypoint_index - 1];
        WormWaypoint waypoint1 = this.waypoints[waypoint_index];

        Vector3 dir = waypoint1.mInPoint - waypoint0.mOutPoint;
        Vector3 nor = dir.normalized;
        float dot = Vector3.Dot(point - waypoint0.mOutPoint, nor);
        // A negative projection means the point lies behind the straight's start, so it belongs to
        // the arc around waypoint0.
        if (dot < 0)
        {
            //在[1]前的弯曲部分
            Vector3 dist = point - waypoint0.mCenter;
            float a = Mathf.Atan2(dist.y, dist.x) * Mathf.Rad2Deg;
            float dis0 = Mathf.Abs(Mathf.DeltaAngle(waypoint0.mMidDegree, a));
            float dis1 = Mathf.Abs(Mathf.DeltaAngle(a, waypoint0.mOutDegree));
            float p = Mathf.Clamp01(dis0 / (dis0 + dis1));
            return waypoint_index * 100 + 10 + p;
        }
        else if (dot < waypoint0.mLength)
        {
            //在[1]与[2]间
            float p = Mathf.Clamp01(dot / waypoint0.mLength);
            // waypoint0.mLength is the straight's length here, so a projection of 2 on a 5-long
            // straight yields i*100 + 20.4.
            return waypoint_index * 100 + 20 + p;
        }
        else
        {
            //在[2]之后的弯曲部分
            Vector3 dist = point - waypoint1.mCenter;
            float a = Mathf.Atan2(dist.y, dist.x) * Mathf.Rad2Deg;
            float dis0 = Mathf.Abs(Mathf.DeltaAngle(waypoint1.mInDegree, a));
            float dis1 = Mathf.Abs(Mathf.DeltaAngle(a, waypoint1.mMidDegree));
            float p = Mathf.Clamp01(dis0 / (dis0 + dis1));
            return waypoint_index * 100 + 30 + p;
        }
    }

    /// <summary>
    /// Inverts GetLength by walking segments until the first one whose end milestone reaches the
    /// length, then peeling off waypoint0's outgoing arc, the straight and waypoint1's incoming arc
    /// in turn. With mMilestone 0 and 10, mMidOutLength 2, mLength 5 and mInMidLength 3, a length
    /// of 4 lands 2 into the straight and returns 120.4. Lengths past the last milestone, or fewer
    /// than two waypoints, return 0, which every pose and length method treats as no segment.
    /// </summary>
    public float GetProgress(float length)
    {
        for (int i = 1; i < this.waypoints.Length; i++)
        {
            WormWaypoint waypoint0 = this.waypoints[i - 1];
            WormWaypoint waypoint1 = this.waypoints[i];
            // Milestones must ascend along the list, since the first milestone at or above the
            // length ends the search.
            if (length <= waypoint1.mMilestone)
            {
                float p = length - waypoint0.mMilestone;
                if (p <= waypoint0.mMidOutLength)
                {
                    //在[1]前的弯曲部分
                    float pr = Mathf.Clamp01(p / waypoint0.mMidOutLength);
                    return i * 100 + 10 + pr;
                }
                p -= waypoint0.mMidOutLength;
                if (p <= waypoint0.mLength)
                {
                    //在[1]与[2]间
                    float pr = Mathf.Clamp01(p / waypoint0.mLength);
                    return i * 100 + 20 + pr;
                }
                p -= waypoint0.mLength;
                float pp = Mathf.Clamp01(p / waypoint1.mInMidLength);
                return i * 100 + 30 + pp;
            }
        }

        return 0;
    }

    /// <summary>
    /// Same walk as GetProgress but over the ceiling line's milestones and lengths, so one distance
    /// maps to a different progress on the ceiling than on the track.
    /// </summary>
    public float GetCeilingProgress(float length)
    {
        for (int i = 1; i < this.waypoints.Length; i++)
        {
            WormWaypoint waypoint0 = this.waypoints[i - 1];
            WormWaypoint waypoint1 = this.waypoints[i];
            if (length <= waypoint1.mCeilingMilestone)
            {
                float p = length - waypoint0.mCeilingMilestone;
                if (p <= waypoint0.mMidOutCeilingLength)
                {
                    //在[1]前的弯曲部分
                    float pr = Mathf.Clamp01(p / waypoint0.mMidOutCeilingLength);
                    return i * 100 + 10 + pr;
                }
                p -= waypoint0.mMidOutCeilingLength;
                if (p <= waypoint0.mCeilingLength)
                {
                    //在[1]与[2]间
                    float pr = Mathf.Clamp01(p / waypoint0.mCeilingLength);
                    return i * 100 + 20 + pr;
                }
                p -= waypoint0.mCeilingLength;
                float pp = Mathf.Clamp01(p / waypoint1.mInMidCeilingLength);
                return i * 100 + 30 + pp;
            }
        }

        return 0;
    }

    /// <summary>
    /// Floor-line counterpart of GetProgress; Move and the floor gizmo use it to turn floor
    /// distance back into progress.
    /// </summary>
    public float GetFloorProgress(float length)
    {
        for (int i = 1; i < this.waypoints.Length; i++)
        {
            WormWaypoint waypoint0 = this.waypoints[i - 1];
            WormWaypoint waypoint1 = this.waypoints[i];
            if (length <= waypoint1.mFloorMilestone)
            {
                float p = length - waypoint0.mFloorMilestone;
                if (p <= waypoint0.mMidOutFloorLength)
                {
                    //在[1]前的弯曲部分
                    float pr = Mathf.Clamp01(p / waypoint0.mMidOutFloorLength);
                    return i * 100 + 10 + pr;
                }
                p -= waypoint0.mMidOutFloorLength;
                if (p <= waypoint0.mFloorLength)
                {
                    //在[1]与[2]间
                    float pr = Mathf.Clamp01(p / waypoint0.mFloorLength);
                    return i * 100 + 20 + pr;
                }
                p -= waypoint0.mFloorLength;
                float pp = Mathf.Clamp01(p / waypoint1.mInMidFloorLength);
                return i * 100 + 30 + pp;
            }
        }

        return 0;
    }

    public Quaternion GetRotation(float progress)
    {
        return this.GetRotation(progress, 0);
    }

    /// <summary>
    /// Decodes progress into segment index, section and fraction, then returns a Z rotation. On
    /// waypoint0's arc it interpolates from mid to out angle, on the straight it stays at
    /// mOutDegree, and on waypoint1's arc it interpolates from in to mid angle. A positive
    /// trackHeight on the waypoint in use adds 180°, and offset is added on top; Move and
    /// GetFloorRotation pass -90.
    /// </summary>
    public Quaternion GetRotation(float progress, float offset)
    {
        // Because index × 100 and the 10/20/30 section bases are all even, progress % 2 recovers
        // the fraction: 220.5 % 2 is 0.5, and a full fraction 221 gives 1.
        float p = progress % 2;
        int waypoint_index = (int)progress / 100;
        // The fraction adds at most 1 to the section base, so the thresholds 15, 25 and 35
        // separate sections 10–11, 20–21 and 30–31.
        int section_index = (int)progress % 100;
        if (waypoint_index <= 0)
        {
            return Quaternion.identity;
        }
        WormWaypoint waypoint0 = this.waypoints[waypoint_index - 1];
        WormWaypoint waypoint1 = this.waypoints[waypoint_index];
        if (section_index < 15)
        {
            //在[1]前的弯曲部分
            offset += waypoint0.trackHeight > 0 ? 180 : 0;
            return Quaternion.Euler(0, 0, Mathf.LerpAngle(waypoint0.mMidDegree, waypoint0.mOutDegree, p) + offset);
        }
        else if (section_index < 25)
        {
            //在[1]与[2]间
            offset += waypoint0.trackHeight > 0 ? 180 : 0;
            return Quaternion.Euler(0, 0, waypoint0.mOutDegree + offset);
        }
        else if (section_index < 35)
        {
            //在[2]之后的弯曲部分
            offset += waypoint1.trackHeight > 0 ? 180 : 0;
            return Quaternion.Euler(0, 0, Mathf.LerpAngle(waypoint1.mInDegree, waypoint1.mMidDegree, p) + offset);
        }

        return Quaternion.identity;
    }

    /// <summary>
    /// On arcs the point sits trackHeight from the arc centre, opposite the rotation's right axis;
    /// on the straight it is lerped between waypoint0.mOutPoint and waypoint1.mInPoint and the
    /// rotation is ignored. Callers pass GetRotation of the same progress.
    /// </summary>
    public Vector3 GetPoint(float progress, Quaternion rotation)
    {
        float p = progress % 2;
        int waypoint_index = (int)progress / 100;
        int section_index = (int)progress % 100;
        if (waypoint_index <= 0)
        {
            return Vector3.zero;
        }
        WormWaypoint waypoint0 = this.waypoints[waypoint_index - 1];
        WormWaypoint waypoint1 = this.waypoints[waypoint_index];
        if (section_index < 15)
        {
            //在[1]前的弯曲部分
            return rotation * new Vector3(-waypoint0.trackHeight, 0) + waypoint0.mCenter;
        }
        else if (section_index < 25)
        {
            //在[1]与[2]间
            return Vector3.Lerp(waypoint0.mOutPoint, waypoint1.mInPoint, p);
        }
        else if (section_index < 35)
        {
            //在[2]之后的弯曲部分
            return rotation * new Vector3(-waypoint1.trackHeight, 0) + waypoint1.mCenter;
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Like GetPoint but shifted by ceilingOffset along the rotation's right axis on arcs, and
    /// lerped between the waypoints' stored ceiling points on the straight.
    /// </summary>
    public Vector3 GetCeiling(float progress, Quaternion rotation)
    {
        float p = progress % 2;
        int waypoint_index = (int)progress / 100;
        int section_index = (int)progress % 100;
        if (waypoint_index <= 0)
        {
            return Vector3.zero;
        }
        WormWaypoint waypoint0 = this.waypoints[waypoint_index - 1];
        WormWaypoint waypoint1 = this.waypoints[waypoint_index];
        if (section_index < 15)
        {
            //在[1]前的弯曲部分
            return rotation * new Vector3(-waypoint0.trackHeight + this.ceilingOffset, 0) + waypoint0.mCenter;
        }
        else if (section_index < 25)
        {
            //在[1]与[2]间
            return Vector3.Lerp(waypoint0.mOutCeiling, waypoint1.mInCeiling, p);
        }
        else if (section_index < 35)
        {
            //在[2]之后的弯曲部分
            return rotation * new Vector3(-waypoint1.trackHeight + this.ceilingOffset, 0) + waypoint1.mCenter;
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Floor counterpart of GetCeiling, using floorOffset and the stored floor points.
    /// </summary>
    public Vector3 GetFloor(float progress, Quaternion rotation)
    {
        float p = progress % 2;
        int waypoint_index = (int)progress / 100;
        int section_index = (int)progress % 100;
        if (waypoint_index <= 0)
        {
            return Vector3.zero;
        }
        WormWaypoint waypoint0 = this.waypoints[waypoint_index - 1];
        WormWaypoint waypoint1 = this.waypoints[waypoint_index];
        if (section_index < 15)
        {
            //在[1]前的弯曲部分
            return rotation * new Vector3(-waypoint0.trackHeight + this.floorOffset, 0) + waypoint0.mCenter;
        }
        else if (section_index < 25)
        {
            //在[1]与[2]间
            return Vector3.Lerp(waypoint0.mOutFloor, waypoint1.mInFloor, p);
        }
        else if (section_index < 35)
        {
            //在[2]之后的弯曲部分
            return rotation * new Vector3(-waypoint1.trackHeight + this.floorOffset, 0) + waypoint1.mCenter;
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Converts progress back to distance along the floor line: waypoint0's floor milestone, plus
    /// the sections already passed, plus the fraction of the current one. A zero index or an
    /// unknown section returns 0.
    /// </summary>
    public float GetFloorLength(float progress)
    {
        float p = progress % 2;
        int waypoint_index = (int)progress / 100;
        int section_index = (int)progress % 100;
        if (waypoint_index <= 0)
        {
            return 0;
        }
        WormWaypoint waypoint0 = this.waypoints[waypoint_index - 1];
        WormWaypoint waypoint1 = this.waypoints[waypoint_index];
        if (section_index < 15)
        {
            //在[1]前的弯曲部分
            return waypoint0.mFloorMilestone + waypoint0.mMidOutFloorLength * p;
        }
        else if (section_index < 25)
        {
            //在[1]与[2]间
            return waypoint0.mFloorMilestone + waypoint0.mMidOutFloorLength + waypoint0.mFloorLength * p;
        }
        else if (section_index < 35)
        {
            //在[2]之后的弯曲部分
            return waypoint0.mFloorMilestone + waypoint0.mMidOutFloorLength + waypoint0.mFloorLength + waypoint1.mInMidFloorLength * p;
        }

        return 0;
    }

    /// <summary>
    /// Ceiling-line version of the same conversion.
    /// </summary>
    public float GetCeilingLength(float progress)
    {
        float p = progress % 2;
        int waypoint_index = (int)progress / 100;
        int section_index = (int)progress % 100;
        if (waypoint_index <= 0)
        {
            return 0;
        }
        WormWaypoint waypoint0 = this.waypoints[waypoint_index - 1];
        WormWaypoint waypoint1 = this.waypoints[waypoint_index];
        if (section_index < 15)
        {
            //在[1]前的弯曲部分
            return waypoint0.mCeilingMilestone + waypoint0.mMidOutCeilingLength * p;
        }
        else if (section_index < 25)
        {
            //在[1]与[2]间
            return waypoint0.mCeilingMilestone + waypoint0.mMidOutCeilingLength + waypoint0.mCeilingLength * p;
        }
        else if (section_index < 35)
        {
            //在[2]之后的弯曲部分
            return waypoint0.mCeilingMilestone + waypoint0.mMidOutCeilingLength + waypoint0.mCeilingLength + waypoint1.mInMidCeilingLength * p;
        }

        return 0;
    }

    /// <summary>
    /// Track-line distance for a progress, the inverse of GetProgress: 120.4 with mMilestone 0,
    /// mMidOutLength 2 and mLength 5 gives 0 + 2 + 5 × 0.4 = 4.
    /// </summary>
    public float GetLength(float progress)
    {
        float p = progress % 2;
        int waypoint_index = (int)progress / 100;
        int section_index = (int)progress % 100;
        if (waypoint_index <= 0)
        {
            return 0;
        }
        WormWaypoint waypoint0 = this.waypoints[waypoint_index - 1];
        WormWaypoint waypoint1 = this.waypoints[waypoint_index];
        if (section_index < 15)
        {
            //在[1]前的弯曲部分
            return waypoint0.mMilestone + waypoint0.mMidOutLength * p;
        }
        else if (section_index < 25)
        {
            //在[1]与[2]间
            return waypoint0.mMilestone + waypoint0.mMidOutLength + waypoint0.mLength * p;
        }
        else if (section_index < 35)
        {
            //在[2]之后的弯曲部分
            return waypoint0.mMilestone + waypoint0.mMidOutLength + waypoint0.mLength + waypoint1.mInMidLength * p;
        }

        return 0;
    }

    /// <summary>
    /// Draws each waypoint's arc circle, then samples the track, floor and ceiling lines every 0.1
    /// units of their own length, converting each distance to progress and pose and joining
    /// successive points. Finally it links each waypoint's floor and ceiling end points.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = new Color(0, 1, 1, 0.2f);
        for (int i = 0; i < this.waypoints.Length; i++)
        {
            WormWaypoint waypoint = this.waypoints[i];
            // Waypoints without a body are skipped for the sphere only.
            if (waypoint == null || waypoint.body == null)
            {
                continue;
            }

            // The sphere sits trackHeight above the body and has radius trackHeight.
            Gizmos.DrawWireSphere(waypoint.body.position + Vector3.up * waypoint.trackHeight, waypoint.trackHeight);
        }

        Gizmos.color = new Color(0, 1, 0, 1);
        float length = GetLength();
        float progress = GetProgress(0);
        Quaternion q = GetRotation(progress);
        Vector3 p1 = GetPoint(progress, q);
        for (float i = 0; i < length; i += 0.1f)
        {
            progress = GetProgress(i);
            q = GetRotation(progress);
            Vector3 p2 = GetPoint(progress, q);
            Gizmos.DrawLine(p1, p2);
            p1 = p2;
        }

        Gizmos.color = new Color(0, 1, 0, 0.5f);
        length = this.mFloorLength;
        progress = GetFloorProgress(0);
        q = GetRotation(progress);
        p1 = GetFloor(progress, q);
        for (float i = 0; i < length; i += 0.1f)
        {
            progress = GetFloorProgress(i);
            q = GetRotation(progress);
            Vector3 p2 = GetFloor(progress, q);
            Gizmos.DrawLine(p1, p2);
            p1 = p2;
        }

        length = this.mCeilingLength;
        progress = GetCeilingProgress(0);
        q = GetRotation(progress);
        p1 = GetCeiling(progress, q);
        for (float i = 0; i < length; i += 0.1f)
        {
            progress = GetCeilingProgress(i);
            q = GetRotation(progress);
            Vector3 p2 = GetCeiling(progress, q);
            Gizmos.DrawLine(p1, p2);
            p1 = p2;
        }

        for (int i = 0; i < this.waypoints.Length; i++)
        {
            WormWaypoint waypoint = this.waypoints[i];
            Gizmos.DrawLine(waypoint.mInFloor, waypoint.mInCeiling);
            Gizmos.DrawLine(waypoint.mOutFloor, waypoint.mOutCeiling);
        }
    }
    #endregion

    #region 对内方法

    /// <summary>
    /// Returns the worm whose span, from endProgress up to startProgress, contains the progress. A
    /// worm whose startProgress does not exceed its endProgress instead matches any progress at or
    /// before its start. The scan starts at the last worm, so later entries win when spans overlap;
    /// null means no worm matched.
    /// </summary>
    protected Worm FindWorm(float progress)
    {
        for (int i = this.worms.Length - 1; i >= 0; i--)
        {
            Worm worm = this.worms[i];
            if (worm.endProgress <= progress && progress <= worm.startProgress)
            {
                return worm;
            }
            if (progress <= worm.startProgress && worm.startProgress <= worm.endProgress)
            {
                return worm;
            }
        }

        return null;
    }

    /// <summary>
    /// Steps the motor toward the point by at most 0.2 per call, so far targets take several calls;
    /// callers then inspect the motor's collision flags to see whether the step was blocked.
    /// </summary>
    protected void MotorTranslateTo(CharacterMotor motor, Vector3 point)
    {
        Vector3 a = point - motor.Center;
        motor.Translate(a.normalized, Mathf.Min(0.2f, a.magnitude));
    }

    /// <summary>
    /// Signed distance of the point from the track line along the rotation's right axis, compared
    /// against floorOffset and ceilingOffset to decide which band the point is in.
    /// </summary>
    protected float GetDistanceFromTrack(Vector3 point, float progress, Quaternion rotation)
    {
        Vector3 pointOnTrack = this.GetPoint(progress, rotation);
        Vector3 dirToCeiling = rotation * Vector3.right;
        return Vector3.Dot(point - pointOnTrack, dirToCeiling);
    }

    /// <summary>
    /// Handles every Fargo in World.current.mFargos driven by this motor: the one at index 0 dies
    /// and any other flies back.
    /// </summary>
    protected void DieOrFlyBack(CharacterMotor motor)
    {
        for (int i = 0; i < World.current.mFargos.Count; i++)
        {
            Fargo fargo = World.current.mFargos[i];
            if (fargo.motor == motor)
            {
                if (i == 0)
                {
                    fargo.OnDead();
                }
                else
                {
                    fargo.FlyBackFromStone();
                }
            }
        }
    }

    /// <summary>
    /// Moves the motor by direction × length according to its vectorState, then may change the
    /// state. vectorData.x holds progress. When a worm is joined, y is set to 1 and z to
    /// worm.startLength minus the motor's track length; the other branches reset vectorData with y
    /// 0.
    /// </summary>
    public override void Move(CharacterMotor motor, Vector3 direction, float length)
    {
        // Saved so that blocked moves on the worm can be undone.
        Vector3 oldCenter = motor.Center;
        switch (motor.vectorState)
        {
            case WormTrack.STATE_FLOATING:
            case WormTrack.STATE_FOLLOWER:
                {
                    float progress = this.FindNearestProgress(motor.Center);
                    Quaternion rotation = this.GetRotation(progress);
                    // Distance before the move; used below to let a motor that was above the
                    // ceiling attach to a worm even when it collides.
                    float oldDistance = this.GetDistanceFromTrack(motor.Center, progress, rotation);
                    motor.Translate(direction, length);
                    progress = this.FindNearestProgress(motor.Center);
                    rotation = this.GetRotation(progress);
                    float distance = this.GetDistanceFromTrack(motor.Center, progress, rotation);
                    // The bands are tested from the floor outward: at or under the floor snaps
                    // onto it, the ceiling band either attaches to a worm or stays below the
                    // ceiling, and anything beyond is free flight.
                    if (distance <= this.floorOffset)
                    {
                        //在地面
                        motor.Center = this.GetFloor(progress, rotation);
                        motor.vectorData = new Vector3(progress, 0);
                        motor.vectorState = WormTrack.STATE_ON_FLOOR;
                        return;
                    }
                    else if (distance <= this.ceilingOffset)
                    {
                        //碰虫
                        Worm worm = this.FindWorm(progress);
                        if (worm != null)
                        {
                            //在虫子上
                            float dProgress = this.GetLength(progress);
                            // A landing within the last unit before the worm's start is moved a
                            // full unit back, so with startLength 20 a hit at 19.6 is treated as
                            // 19.
                            if (worm.startLength - 1 <= dProgress && dProgress <= worm.startLength)
                            {
                                //高度修正
                                dProgress = worm.startLength - 1;
                                progress = this.GetProgress(dProgress);
                                rotation = this.GetRotation(progress);
                            }
                            this.MotorTranslateTo(motor, this.GetCeiling(progress, rotation));
                            // If the step toward the ceiling was blocked, progress is recomputed
                            // from where the motor actually stopped.
                            if (motor.CollisionFlag > 0)
                            {
                                // 碰墙
                                progress = this.FindNearestProgress(motor.Center);
                                rotation = this.GetRotation(progress);
                            }
                            float depth = this.GetDistanceFromTrack(motor.Center, progress, rotation);
                            // Attaches if the motor got within 0.1 of the ceiling, moved without
                            // collision, or was at or above the ceiling before this move;
                            // otherwise DieOrFlyBack handles it.
                            if (depth + 0.1f >= this.ceilingOffset || motor.CollisionFlag == 0 || oldDistance >= this.ceilingOffset)
                            {
                                motor.vectorState = WormTrack.STATE_ON_WORM;
                                // z records the distance from this point back to the worm's start,
                                // which the worm-riding branch keeps updated.
                                motor.vectorData = new Vector3(progress, 1, worm.startLength - this.GetLength(progress));
                            }
                            else
                            {
                                // 强行嵌入Worm，会被弹到外面
                                this.DieOrFlyBack(motor);
                            }
                        }
                        else
                        {
                            //在两虫之间
                            motor.vectorData = new Vector3(progress, 0);
                            motor.vectorState = WormTrack.STATE_BELOW_CEILING;
                        }
                        return;
                    }
                    else
                    {
                        //悬空
                        motor.vectorData = new Vector3(progress, 0);
                    }
                    // Only the free-flight path reaches this debug line; the other branches have
                    // already returned.
                    float debugNearestProgress = motor.vectorData.x;
                    Quaternion debugNearestRotation = this.GetRotation(debugNearestProgress);
                    Debug.DrawLine(motor.Center, this.GetFloor(debugNearestProgress, debugNearestRotation), Color.red);
                }
                break;
            case WormTrack.STATE_ON_WORM:
            case WormTrack.STATE_ON_WORM_STUCK:
                {
                    motor.ResetLastPlatform();
                    // Worm riding follows the ceiling line: horizontal input moves along it,
                    // downward input re-reads the position from the worm's start, and upward input
                    // detaches; with no input only the debug line runs.
                    if (direction.x != 0)
                    {
                        float oldLength = this.GetLength(motor.vectorData.x);
                        // Advances by ceiling distance, capped at the last waypoint's ceiling
                        // milestone; there is no lower cap here.
                        float newLength = Mathf.Min(this.GetCeilingLength(motor.vectorData.x) + length * direction.x, this.waypoints[this.waypoints.Length - 1].mCeilingMilestone);
                        float progress = this.GetCeilingProgress(newLength);
                        Quaternion rotation = this.GetRotation(progress);
                        Vector3 point = this.GetCeiling(progress, rotation);

                        this.MotorTranslateTo(motor, point);
                        // A blocked step is rolled back entirely, leaving progress and z
                        // unchanged.
                        if (motor.CollisionFlag > 0)
                        {
                            motor.Center = oldCenter;
                        }
                        else
                        {
                            float prefixLength = this.GetLength(progress);
                            motor.vectorData.x = progress;
                            // z shrinks by the track distance gained, keeping it equal to
                            // startLength minus the new track length: with z at 5 and length 10,
                            // moving to 12 leaves z at 3.
                            motor.vectorData.z -= prefixLength - oldLength;
                        }
                    }
                    else if (direction.y < 0)
                    {
                        float prefixProgress = motor.vectorData.x;
                        Worm worm = this.FindWorm(prefixProgress);
                        if (worm != null)
                        {
                            // Places the motor z behind the worm's current start, so the motor is
                            // carried along as the worm's startProgress moves.
                            float length2 = this.GetLength(worm.startProgress) - motor.vectorData.z;
                            // A target outside the track's total length leaves the motor where it
                            // is.
                            if (0 <= length2 && length2 <= this.mLength)
                            {
                                float progress = this.GetProgress(length2);
                                Quaternion rotation = this.GetRotation(progress);
                                Vector3 to = this.GetCeiling(progress, rotation);
                                this.MotorTranslateTo(motor, to);
                                if (motor.CollisionFlag > 0)
                                {
                                    float distance = this.GetDistanceFromTrack(motor.Center, progress, rotation);
                                    // If the motor is still inside the ceiling band, a wall
                                    // blocked it, so it keeps its old position and becomes STUCK
                                    // with z re-derived; beyond the band it falls away.
                                    if (distance <= this.ceilingOffset)
                                    {
                                        // 会爬墙
                                        motor.Center = oldCenter;
                                        progress = this.FindNearestProgress(motor.Center);
                                        rotation = this.GetRotation(progress);
                                        motor.vectorData = new Vector3(progress, 1, worm.startLength - this.GetLength(progress));
                                        motor.vectorState = WormTrack.STATE_ON_WORM_STUCK;
                                    }
                                    else
                                    {
                                        // 掉落
                                        motor.vectorState = WormTrack.STATE_FLOATING;
                                    }
                                }
                                else
                                {
                                    motor.vectorData.x = progress;
                                    // An unblocked step also clears a previous STUCK state.
                                    motor.vectorState = WormTrack.STATE_ON_WORM;
                                }
                            }
                            // Reports ground contact whenever a worm is underneath, even when the
                            // target was out of range.
                            motor.AddCollisionFlag(CharacterMotor.COLLIDE_BOTTOM);
                        }
                        else
                        {
                            motor.vectorState = WormTrack.STATE_BELOW_CEILING;
                        }
                    }
                    else if (direction.y > 0)
                    {
                        float trackProgress = motor.vectorData.x;
                        // The -90 offset turns the input direction into the track's frame, so "up"
                        // points away from the track.
                        Quaternion rotation = this.GetRotation(trackProgress, -90);
                        motor.Translate(rotation * direction, length);
                        // Leaving upward always switches to free flight, whatever the translation
                        // hit.
                        motor.vectorState = WormTrack.STATE_FLOATING;
                    }
                    float debugProgress = motor.vectorData.x;
                    Quaternion debugRotation = this.GetRotation(debugProgress);
                    Debug.DrawLine(motor.Center, this.GetFloor(debugProgress, debugRotation), Color.yellow);
                }
                break;
            case WormTrack.STATE_ON_FLOOR:
                {
                    // On the floor the motor follows the floor line; a worm covering its spot
                    // either pushes it to the worm's start or kills it.
                    motor.ResetLastPlatform();

                    float prefixLength = this.GetFloorLength(motor.vectorData.x);
                    // The round trip through floor length normalises the stored progress onto the
                    // floor line's own parameterisation.
                    float prefixProgress = this.GetFloorProgress(prefixLength);

                    Worm worm = this.FindWorm(prefixProgress);
                    if (worm != null)
                    {
                        float prefixLength2 = this.GetFloorLength(worm.startProgress);
                        // Pushes back only if the worm's start lies less than 2 floor units ahead:
                        // at floor length 10, a start at 11 pushes the motor to 11, while a start
                        // at 15 is fatal.
                        if (prefixLength2 < prefixLength + 2)
                        {
                            // 回弹
                            prefixProgress = worm.startProgress;
                            Quaternion rotation = this.GetRotation(prefixProgress);
                            Vector3 to = this.GetFloor(prefixProgress, rotation);
                            this.MotorTranslateTo(motor, to);
                            // Being blocked on the right while pushed means the motor is crushed.
                            if (motor.CollidedRight)
                            {
                                this.DieOrFlyBack(motor);
                                return;
                            }
                            prefixLength = this.GetFloorLength(prefixProgress);
                            motor.vectorData.x = prefixProgress;
                        }
                        else
                        {
                            this.DieOrFlyBack(motor);
                            return;
                        }
                    }

                    if (direction.x != 0)
                    {
                        bool hasOffset = false;
                        // With a worm present, only forward movement applies.
                        if (worm != null)
                        {
                            if (direction.x > 0)
                            {
                                // 如果撞过虫裁，往后移不会有任何效果
                                prefixLength += length * direction.x;
                                hasOffset = true;
                            }
                        }
                        else
                        {
                            prefixLength += length * direction.x;
                            hasOffset = true;
                        }
                        if (hasOffset)
                        {
                            // The cap keeps the length within the last milestone, so
                            // GetFloorProgress does not return 0 for an overshoot.
                            prefixLength = Mathf.Min(prefixLength, this.waypoints[this.waypoints.Length - 1].mFloorMilestone);
                            prefixProgress = this.GetFloorProgress(prefixLength);
                            Quaternion rotation = this.GetRotation(prefixProgress);
                            Vector3 to = this.GetFloor(prefixProgress, rotation);
                            this.MotorTranslateTo(motor, to);
                            // Any collision, not just a wall, drops the motor into free flight.
                            if (motor.CollisionFlag > 0)
                            {
                                motor.vectorState = WormTrack.STATE_FLOATING;
                            }
                            else
                            {
                                motor.vectorData.x = prefixProgress;
                            }
                        }
                    }
                    else if (direction.y < 0)
                    {
                        // Pressing down on the floor only reports ground contact.
                        motor.AddCollisionFlag(CharacterMotor.COLLIDE_BOTTOM);
                    }
                    else if (direction.y > 0)
                    {
                        float trackProgress = motor.vectorData.x;
                        Quaternion rotation = this.GetRotation(trackProgress, -90);
                        motor.Translate(rotation * direction, length);
                        // Leaving the floor upward enters the below-ceiling state rather than free
                        // flight; a collision re-reads progress from the new position.
                        motor.vectorState = WormTrack.STATE_BELOW_CEILING;
                        if (motor.CollisionFlag > 0)
                        {
                            motor.vectorData.x = this.FindNearestProgress(motor.Center);
                        }
                    }
                    float debugNearestProgress = motor.vectorData.x;
                    Quaternion debugNearestRotation = this.GetRotation(debugNearestProgress);
                    Debug.DrawLine(motor.Center, this.GetFloor(debugNearestProgress, debugNearestRotation), Color.red);
                }
                break;
            case WormTrack.STATE_BELOW_CEILING:
                {
                    // Between floor and ceiling the motor moves freely and is then projected back
                    // onto the track.
                    motor.Translate(direction, length);
                    float progress = this.FindNearestProgress(motor.Center);
                    float length2 = this.GetFloorLength(progress);
                    Quaternion rotation = this.GetRotation(progress);
                    Vector3 floorDir = rotation * Vector3.right;
                    Vector3 pointOnTrack = this.GetPoint(progress, rotation);
                    // Same measure as GetDistanceFromTrack, computed inline.
                    float depth = Vector3.Dot(motor.Center - pointOnTrack, floorDir);
                    // Reaching the ceiling distance here turns into free flight.
                    if (depth >= this.ceilingOffset)
                    {
                        motor.vectorState = WormTrack.STATE_FLOATING;
                        return;
                    }
                    {
                        // 回弹
                        Worm worm = this.FindWorm(progress);
                        if (worm != null)
                        {
                            float length3 = this.GetLength(worm.startProgress);
                            float length4 = this.GetLength(progress);
                            // Same 2-unit rule as on the floor, but measured on the track line;
                            // the push keeps the current depth.
                            if (length3 < length4 + 2)
                            {
                                progress = worm.startProgress;
                                rotation = this.GetRotation(progress);
                                Vector3 pos = this.GetPoint(progress, rotation);
                                this.MotorTranslateTo(motor, pos + rotation * Vector3.right * depth);
                                if (motor.CollidedRight)
                                {
                                    this.DieOrFlyBack(motor);
                                    return;
                                }
                                motor.vectorData.x = progress;
                            }
                            else
                            {
                                // 脱离速度大于虫子
                                this.DieOrFlyBack(motor);
                                return;
                            }
                        }
                    }
                    // Uses the depth from before any push.
                    if (depth <= this.floorOffset)
                    {
                        motor.vectorState = WormTrack.STATE_ON_FLOOR;
                        motor.vectorData.x = progress;
                        return;
                    }
                    else
                    {
                        motor.vectorData.x = progress;
                    }
                    float debugNearestProgress = motor.vectorData.x;
                    Quaternion debugNearestRotation = this.GetRotation(debugNearestProgress);
                    Debug.DrawLine(motor.Center, this.GetFloor(debugNearestProgress, debugNearestRotation), Color.white);
                }
                break;
        }
    }

    /// <summary>
    /// Gives the track's -90 frame to motors that stand on the floor, ride a worm or follow,
    /// provided they are within ceilingOffset + 1 of the track point. STUCK, below-ceiling and
    /// floating motors, or more distant ones, get identity.
    /// </summary>
    public override Quaternion GetFloorRotation(CharacterMotor motor)
    {
        if (motor.vectorState == STATE_ON_FLOOR || motor.vectorState == STATE_ON_WORM || motor.vectorState == STATE_FOLLOWER)
        {
            float progress = motor.vectorData.x;
            Quaternion rotation = this.GetRotation(progress);
            Vector3 floor = this.GetPoint(progress, rotation);

            if ((floor - motor.Center).magnitude <= (this.ceilingOffset + 1))
            {
                return this.GetRotation(progress, -90);
            }
        }
        return Quaternion.identity;
    }

    /// <summary>
    /// Positions a follower motor from a recorded log at the given time. The log point is read
    /// first, which also sets mLastFargoLogProgress; if a worm now covers that progress, the
    /// follower is snapped to the worm's start instead. Outside worms only walk and idle entries
    /// are replayed, and otherwise, or with no log point, the motor is set floating and false is
    /// returned. On success it sets the follower state, eases toward the target and faces the log's
    /// direction.
    /// </summary>
    public override bool TryApplyFargoLogToFollower(Fargo fargo, CharacterMotor motor, FargoLog mLog, float time)
    {
        Vector3 result = Vector3.zero;
        bool isInLog = this.TryGetFargoLogPoint(mLog, time, out result);
        float progress = this.mLastFargoLogProgress;
        bool isInWorm = false;
        float depth = this.GetLength(progress);
        // Logs ending on a worm (state value 3) skip the worm check.
        if (mLog.endVectorData.y != 3)
        {
            // mLog中包含虫子不再作有关判断
            for (int i = this.worms.Length - 1; i >= 0; i--)
            {
                Worm worm = this.worms[i];
                if (worm.endProgress <= progress && progress <= worm.startProgress)
                {
                    isInWorm = true;
                    // The loop does not stop at a match, so the lowest-index covering worm decides
                    // the final progress.
                    progress = worm.startProgress;
                }
            }
        }
        if (!isInWorm)
        {
            if (!isInLog)
            {
                motor.vectorState = WormTrack.STATE_FLOATING;
                return false;
            }
            if (mLog.action != Fargo.LOG_WALK && mLog.action != Fargo.LOG_IDLE)
            {
                motor.vectorState = WormTrack.STATE_FLOATING;
                return false;
            }
        }
        if (isInWorm)
        {
            // 1 is STATE_ON_FLOOR, so the follower is placed on the floor at the worm's start.
            if (mLog.endVectorData.y == 1)
            {
                result = this.GetFloor(progress, this.GetRotation(progress));
            }
            else if (mLog.endVectorData.y == 3)
            {
                result = this.GetCeiling(progress, this.GetRotation(progress));
            }
            else
            {
                Quaternion rotation = this.GetRotation(progress);
                Vector3 right = rotation * Vector3.right;

                result = this.GetFloor(progress, rotation);
                // Jumps and falls rise off the floor by the computed fall height; a fall height of
                // ceilingOffset + 0.5 or more releases the follower.
                if (mLog.action == Fargo.LOG_JUMP ||
                     mLog.action == Fargo.LOG_JUMP_BACK ||
                     mLog.action == Fargo.LOG_FALL)
                {
                    float uy = mLog.data.y;
                    float fallHeight = fargo.CalculateFallingDistance(uy, time - mLog.startTime);
                    if (fallHeight >= this.ceilingOffset + 0.5f)
                    {
                        motor.vectorState = WormTrack.STATE_FLOATING;
                        return false;
                    }
                    // Negative heights are clamped so the point never drops below the floor line.
                    result += right * Mathf.Max(0, fallHeight);
                    // mLog可能更快到达对方
                    if (World.current.fargo != null)
                    {
                        // The follower is never placed past World.current.fargo in x; beyond it,
                        // it takes that Fargo's position and progress.
                        if (result.x > World.current.fargo.center.position.x)
                        {
                            result = World.current.fargo.center.position;
                            progress = World.current.fargo.motor.vectorData.x;
                        }
                    }
                    // 下会穿过
                    if ((result - motor.Center).sqrMagnitude < 1)
                    {
                        motor.Center = result;
                    }
                    else
                    {
                        motor.Center = Vector3.Lerp(motor.Center, result, 10 * Time.deltaTime);
                    }
                    // This path returns before the vectorFloor, vectorData and state assignments
                    // below.
                    return true;
                }
            }
            // mLog可能更快到达对方
            if (World.current.fargo != null)
            {
                if (result.x > World.current.fargo.center.position.x)
                {
                    result = World.current.fargo.center.position;
                    progress = World.current.fargo.motor.vectorData.x;
                }
            }
        }

        // Claims the motor for this track as a follower at the final progress.
        motor.vectorFloor = this;
        motor.vectorData = new Vector3(progress, 0, 0);
        motor.vectorState = WormTrack.STATE_FOLLOWER;
        // 下会穿过
        if ((result - motor.Center).sqrMagnitude < 1)
        {
            // Within 1 unit (squared distance under 1) the motor snaps; farther away it eases by a
            // factor of 10 × deltaTime per frame.
            motor.Center = result;
        }
        else
        {
            motor.Center = Vector3.Lerp(motor.Center, result, 10 * Time.deltaTime);
        }
        // Facing follows whether the log's progress increased; equal values leave it unchanged.
        if (mLog.startVectorData.x < mLog.endVectorData.x)
        {
            fargo.cockpit.face = Agent.FACE_RIGHT;
        }
        else if (mLog.startVectorData.x > mLog.endVectorData.x)
        {
            fargo.cockpit.face = Agent.FACE_LEFT;
        }
        return true;
    }

    /// <summary>
    /// Finds where a log entry places the motor at the given time: its start when there is no
    /// duration or no time has passed, its end once the duration has passed, and otherwise a point
    /// interpolated by track length between the two. Every path records the chosen progress in
    /// mLastFargoLogProgress. Only logs whose start state is 1 (floor) or 3 (worm ceiling) yield a
    /// point; others return false with Vector3.zero.
    /// </summary>
    public override bool TryGetFargoLogPoint(FargoLog mLog, float time, out Vector3 result)
    {
        float elapsedTime = time - mLog.startTime;

        if (mLog.deltaTime <= 0 || elapsedTime <= 0)
        {
            float progress = mLog.startVectorData.x;
            this.mLastFargoLogProgress = progress;
            Quaternion rotation = this.GetRotation(progress);
            if (mLog.startVectorData.y == 1)
            {
                result = this.GetFloor(progress, rotation);
                return true;
            }
            else if (mLog.startVectorData.y == 3)
            {
                result = this.GetCeiling(progress, rotation);
                return true;
            }
        }
        else if (elapsedTime >= mLog.deltaTime)
        {
            float progress = mLog.endVectorData.x;
            this.mLastFargoLogProgress = progress;
            Quaternion rotation = this.GetRotation(progress);
            // The start state picks floor or ceiling, even for the end point.
            if (mLog.startVectorData.y == 1)
            {
                result = this.GetFloor(progress, rotation);
                return true;
            }
            else if (mLog.startVectorData.y == 3)
            {
                result = this.GetCeiling(progress, rotation);
                return true;
            }
        }
        // Also reached when the start or end branch found another state; the same state test then
        // fails again.
        if (mLog.deltaTime > 0)
        {
            float length0 = this.GetLength(mLog.startVectorData.x);
            float length1 = this.GetLength(mLog.endVectorData.x);
            float t = Mathf.Clamp01(elapsedTime / mLog.deltaTime);
            // Example: lengths 4 and 10 over 2 seconds, 0.5 seconds in, give t 0.25 and length
            // 5.5.
            float length = Mathf.Lerp(length0, length1, t);
            float progress = this.GetProgress(length);
            this.mLastFargoLogProgress = progress;
            Quaternion rotation = this.GetRotation(progress);
            if (mLog.startVectorData.y == 1)
            {
                result = this.GetFloor(progress, rotation);
                return true;
            }
            else if (mLog.startVectorData.y == 3)
            {
                result = this.GetCeiling(progress, rotation);
                return true;
            }
        }
        result = Vector3.zero;
        return false;
    }

    /// <summary>
    /// Writes the motor's current position into a log's end. For the floor, worm, stuck and
    /// below-ceiling states, a non-inserted log is only updated when it already ends on this track
    /// in the same state. On success the end progress and state are copied, plus the worm offset z
    /// for the non-floor states. For any other state the end floor is cleared, except that a
    /// non-inserted log still ending on this track returns false.
    /// </summary>
    public override bool TryUpdateFargoLog(CharacterMotor motor, FargoLog mLog, bool inserted)
    {
        if (motor.vectorState == STATE_ON_FLOOR)
        {
            if (!inserted)
            {
                if (mLog.endVectorFloor != this)
                {
                    return false;
                }
                if (mLog.endVectorData.y != motor.vectorState)
                {
                    return false;
                }
            }
            mLog.endVectorFloor = this;
            mLog.endVectorData.x = motor.vectorData.x;
            mLog.endVectorData.y = motor.vectorState;
            return true;
        }
        if (motor.vectorState == STATE_ON_WORM)
        {
            if (!inserted)
            {
                if (mLog.endVectorFloor != this)
                {
                    return false;
                }
                if (mLog.endVectorData.y != motor.vectorState)
                {
                    return false;
                }
            }
            mLog.endVectorFloor = this;
            mLog.endVectorData.x = motor.vectorData.x;
            mLog.endVectorData.z = motor.vectorData.z;
            mLog.endVectorData.y = motor.vectorState;
            return true;
        }
        if (motor.vectorState == STATE_ON_WORM_STUCK)
        {
            if (!inserted)
            {
                if (mLog.endVectorFloor != this)
                {
                    return false;
                }
                if (mLog.endVectorData.y != motor.vectorState)
                {
                    return false;
                }
            }
            mLog.endVectorFloor = this;
            mLog.endVectorData.x = motor.vectorData.x;
            mLog.endVectorData.z = motor.vectorData.z;
            mLog.endVectorData.y = motor.vectorState;
            return true;
        }
        if (motor.vectorState == STATE_BELOW_CEILING)
        {
            if (!inserted)
            {
                if (mLog.endVectorFloor != this)
                {
                    return false;
                }
                if (mLog.endVectorData.y != motor.vectorState)
                {
                    return false;
                }
            }
            mLog.endVectorFloor = this;
            mLog.endVectorData.x = motor.vectorData.x;
            mLog.endVectorData.z = motor.vectorData.z;
            mLog.endVectorData.y = motor.vectorState;
            return true;
        }
        if (!inserted && mLog.endVectorFloor == this)
        {
            return false;
        }
        mLog.endVectorFloor = null;
        return true;
    }
    #endregion
}
