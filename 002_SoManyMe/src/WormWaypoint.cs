/*
 * Stores one track waypoint's geometry for WormTrack: its arc centre and radius (trackHeight), in,
 * mid and out points and angles, and lengths and cumulative milestones for the track, floor and
 * ceiling lines.
 */
using UnityEngine;

public class WormWaypoint : MonoBehaviour
{
    public Transform body;
    public float trackHeight;

    public Vector3 mInPoint;
    public Vector3 mMidPoint;
    public Vector3 mOutPoint;

    public Vector3 mInCeiling;
    public Vector3 mMidCeiling;
    public Vector3 mOutCeiling;

    public Vector3 mInFloor;
    public Vector3 mMidFloor;
    public Vector3 mOutFloor;

    public Vector3 mCenter;

    public float mCeilingLength;
    public float mLength;
    public float mFloorLength;

    public float mInDegree;
    public float mMidDegree;
    public float mOutDegree;

    public float mInMidCeilingLength;
    public float mInMidLength;
    public float mInMidFloorLength;

    public float mMidOutCeilingLength;
    public float mMidOutLength;
    public float mMidOutFloorLength;

    /// <summary>
    /// Distance from the line's start to this waypoint's mid point; must ascend along
    /// WormTrack.waypoints.
    /// </summary>
    public float mCeilingMilestone;
    public float mMilestone;
    public float mFloorMilestone;
}
