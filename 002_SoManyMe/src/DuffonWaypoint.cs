/*
 * Data for one point on a Duffon path: its transform, action, speed and checkpoint.
 */
using UnityEngine;

public class DuffonWaypoint : MonoBehaviour
{
    public Transform body;
    public DuffonWaypointAction action;
    public float speed;
    public Transform checkPoint;
}
