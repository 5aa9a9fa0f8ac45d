/*
 * Drives characters along a worm-shaped track in a sky level and pulls balloon stones into its
 * worms. `Move` is a small state machine keyed on `motor.vectorState`, with `motor.vectorData.x`
 * holding the character's progress along the track. A character is either floating free, standing
 * on the floor surface, or in the band below the track (`STATE_BELOW_TRACK`). `Update` runs every
 * frame over the world's stones, independent of any motor. A stone close to the track and inside a
 * worm's progress range is either jumped to that worm's start or held at the band's edge.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkyWormTrack : WormTrack
{
    /// <summary>
    /// Extra vector state used alongside the inherited floating, follower and on-floor states;
    /// while in it, `vectorData.x` still tracks the nearest progress.
    /// </summary>
    public const int STATE_BELOW_TRACK = 20;

	/// <summary>
	/// Moves the motor by `direction * length` according to its current state and may switch that
	/// state; the progress stored in `vectorData.x` must stay in step with the motor's position for
	/// the other branches to work.
	/// </summary>
	public override void Move(CharacterMotor motor, Vector3 direction, float length)
    {
        Vector3 p = motor.Center;
        int state = motor.vectorState;
        if (state == STATE_FLOATING || state == STATE_FOLLOWER)
        {
            float progress1 = FindNearestProgress(motor.Center);
            Quaternion floorRotation1 = GetRotation(progress1);
            float floorDistance1 = GetDistanceFromTrack(motor.Center, progress1, floorRotation1);
            motor.Translate(direction, length);
            
            float progress2 = FindNearestProgress(motor.Center);
            Quaternion floorRotation2 = GetRotation(progress2);
            float floorDistance2 = GetDistanceFromTrack(motor.Center, progress2, floorRotation2);
            p = motor.Center;
            // Snapping onto the floor is allowed only while the centre's x lies in 50..71; outside
            // that span, even a motor touching the floor stays airborne or below the track.
            if (floorDistance2 <= floorOffset && 50f <= p.x && p.x <= 71f)
            {
                motor.Center = GetFloor(progress2, floorRotation2);
                motor.vectorData = new Vector3(progress2, 0);
                motor.vectorState = STATE_ON_FLOOR;
            }
            else if (floorDistance2 <= ceilingOffset)
            {
                // Close enough to the track but not landed: remember the nearest progress so the
                // below-track branch starts from it.
                motor.vectorData = new Vector3(progress2, 0);
                motor.vectorState = STATE_BELOW_TRACK;
            }
            else
            {
                // Too far from the track to change state; the red line shows the floor point at
                // the last stored progress, for debugging only.
                float progress3 = motor.vectorData.x;
                Quaternion floorRotation3 = GetRotation(progress3);
                Debug.DrawLine(motor.Center, GetFloor(progress3, floorRotation3), Color.red);
            }
        }
        else if (state == STATE_ON_FLOOR)
        {
            // On the floor, movement is done in arc length along the floor rather than in world
            // space, then converted back to progress to find the new floor point.
            float floorLength = GetFloorLength(motor.vectorData.x);
            float progress;
            Worm worm = FindWorm(GetFloorProgress(floorLength));
            
            // Check for jump into what worm.
            if (worm != null)
            {
                float wormStartLength = GetFloorLength(worm.startProgress);
                // The worm's start must be less than 2 units of floor length ahead: with
                // floorLength 10, a worm starting at 11.5 is entered, while one starting at 13
                // makes the method return and wait.
                if (wormStartLength < floorLength + 2f)
                {
                    progress = worm.startProgress; // jump into the worm.
                    Quaternion r = GetRotation(progress);
                    Vector3 f = GetFloor(progress, r);
                    MotorTranslateTo(motor, f);
                    // The progress is taken over only if reaching the worm's start caused no
                    // collision; the left-collision flag is added either way.
                    if (motor.CollisionFlag <= 0) 
                    {
                        floorLength = GetFloorLength(progress);
                        motor.vectorData.x = progress;
                    }
                    motor.AddCollisionFlag(CharacterMotor.COLLIDE_LEFT);
                    if (motor.CollidedRight) return; // Wait the worm jump animation.
                }
                else
                {
                    return; // Wait the worm jump animation.
                }
            }
            
            // Next to a worm only rightward input moves the motor; with no worm, both directions
            // do. Example: floorLength 10, length 0.5, direction.x 1 gives 10.5, which
            // `GetFloorProgress` turns back into a progress.
            if (direction.x != 0) 
            {
                bool translate = false;
                if (worm != null)
                {
                    if (direction.x > 0)
                    {
                        floorLength += length*direction.x;
                        translate = true;
                    }
                }
                else
                {
                    floorLength += length*direction.x;
                    translate = true;
                }
                
                if (translate)
                {
                    progress = GetFloorProgress(floorLength);
                    Quaternion r = GetRotation(progress);
                    Vector3 f = GetFloor(progress, r);
                    MotorTranslateTo(motor, f);
    
                    // A blocked floor move drops the motor back to floating and leaves the stored
                    // progress unchanged.
                    if (motor.CollisionFlag > 0) 
                    {
                        motor.vectorState = STATE_FLOATING;
                    }
                    else
                    {
                        motor.vectorData.x = progress;
                    }
                }
            } 
            else if (direction.y < 0) 
            {
                // Pressing down on the floor only raises a bottom-collision flag; the motor does
                // not move.
                motor.AddCollisionFlag(CharacterMotor.COLLIDE_BOTTOM);
            }
            else if (direction.y > 0)
            {
                float progress2 = motor.vectorData.x;
                // Up input is turned by the track rotation offset by -90 degrees, moving the motor
                // off the floor surface and into the below-track state.
                Quaternion r = GetRotation(progress2, -90);
                motor.Translate(r*direction, length);
                motor.vectorState = STATE_BELOW_TRACK;
                if (motor.CollisionFlag > 0) 
                {
                    motor.vectorData.x = FindNearestProgress(motor.Center);
                }
            }
            
            p = motor.Center;
            // Leaving the floor uses 49.5..71.5, half a unit wider than the 50..71 landing span,
            // so a motor right at the edge does not flip between states every step.
            if (p.x < 49.5f || p.x > 71.5f)
            {
                motor.vectorState = STATE_BELOW_TRACK;
            }
            else
            {
                float progress2 = motor.vectorData.x;
                Quaternion r2 = GetRotation(progress2);
                Debug.DrawLine(motor.Center, GetFloor(progress2, r2), Color.red);
            }
        }
        else if (state == STATE_BELOW_TRACK)
        {
            // Below the track the motor moves freely; afterwards its offset is measured along the
            // track tangent at the nearest progress.
            motor.Translate(direction, length);
            float progress2 = FindNearestProgress(motor.Center);
            float floorLength2 = GetFloorLength(progress2);
            Quaternion floorRotation2 = GetRotation(progress2);
            Vector3 tangent2 = floorRotation2 * Vector3.right;
            Vector3 pt1 = GetPoint(progress2, floorRotation2);
            // This local shadows the `floorOffset` field, so the comparisons below use
            // `this.floorOffset` for the field.
            float floorOffset = Vector3.Dot(motor.Center - pt1, tangent2);
            p = motor.Center;
            // Landing needs both an offset at or under the field's `floorOffset` and the same
            // 50..71 x span used when floating.
            if (floorOffset <= this.floorOffset && 50f <= p.x && p.x <= 71f)
            {
                motor.vectorState = STATE_ON_FLOOR;
                motor.vectorData.x = progress2;
            }
            else if (floorOffset >= this.floorOffset - 1)
            {
                // Reached when the offset is at least one unit under the field's floorOffset or
                // more, including motors that failed the landing x check; only then does a worm at
                // this progress matter.
                Worm worm = FindWorm(progress2);
                if (worm != null)
                {
                    // This branch compares full track lengths (`startLength`, `GetLength`) rather
                    // than floor lengths; entering the worm keeps the same tangent offset at the
                    // worm's start.
                    float wormStartLength = worm.startLength;
                    float wormEndLength = GetLength(progress2);
                    if (wormStartLength < wormEndLength + 2f)
                    {
                        progress2 = worm.startProgress; // jump into the worm.
                        floorRotation2 = GetRotation(progress2);
                        Vector3 pt2 = GetPoint(progress2, floorRotation2);
                        MotorTranslateTo(motor, pt2 + floorRotation2*Vector3.right*floorOffset);
                
                        if (motor.CollisionFlag <= 0) 
                        {
                            motor.vectorData.x = progress2;
                        }
                        motor.AddCollisionFlag(CharacterMotor.COLLIDE_LEFT);
                        if (motor.CollidedRight) return; // Wait the worm jump animation.
                    }
                    else
                    {
                        // Worm too far ahead: the motor is pushed to one unit short of the floor
                        // point along the tangent and flagged as hitting the top, holding it until
                        // the worm arrives.
                        Vector3 f2 = GetFloor(progress2, floorRotation2);
                        MotorTranslateTo(motor, f2 - floorRotation2*Vector3.right);
                        motor.AddCollisionFlag(CharacterMotor.COLLIDE_TOP);
                        motor.vectorData.x = progress2;
                        return; // Wait the worm jump animation.
                    }
                }
            }

            // Whatever happened above, the stored progress ends up as the nearest progress after
            // this move.
            motor.vectorData.x = progress2;
            float progress3 = motor.vectorData.x;
            Quaternion r3 = GetRotation(progress3);
            Debug.DrawLine(motor.Center, GetFloor(progress3, r3), Color.white);
        }
	}
    
    /// <summary>
    /// Each frame, checks every balloon stone against the worms; a stone is only handled when its
    /// tangent offset is at least `floorOffset - 1`.
    /// </summary>
    void Update()
    {
        List<Stone> mStones = World.current.mStones;
        for (int i=mStones.Count-1; i>=0; --i)
        {
            Stone e = mStones[i];
            if (e.family != Family.BALLOON_STONE) continue;
            BalloonStone balloonStone = e as BalloonStone;
            Vector3 p = e.body.position;
            float progress = FindNearestProgress(p);
            Quaternion floorRotation = GetRotation(progress);
            float floorOffset = GetDistanceFromTrack(p, progress, floorRotation);
            if (floorOffset < this.floorOffset-1) continue;
            float floorLength = GetLength(progress);
            for (int j=worms.Length-1; j>=0; --j)
            {
                Worm worm = worms[j];
                // A stone belongs to the first worm, scanning from the last, whose range
                // [lastEndProgress, startProgress] contains its progress; the `break` stops after
                // that one.
                if (worm.lastEndProgress <= progress && progress <= worm.startProgress)
                {
                    float wormStartLength = worm.startLength;
                    // Same 2-unit rule as for characters: a stone at length 10 enters a worm
                    // starting at 11.5, its velocity cleared before the move, while a worm at 13
                    // only holds it at `floorOffset - 1` along the tangent.
                    if (wormStartLength < floorLength + 2f)
                    {
                        progress = worm.startProgress; // jump into the worm.
                        floorRotation = GetRotation(progress);
                        Vector3 pt = GetPoint(progress, floorRotation);
                        Vector3 f = pt + floorRotation*Vector3.right*floorOffset;
                        Vector3 v = f - e.body.position;
                        balloonStone.velocity = Vector3.zero;
                        balloonStone.Move(v.normalized, v.magnitude);
                    }
                    else
                    {
                        Vector3 pt = GetPoint(progress, floorRotation);
                        Vector3 f = pt + floorRotation*Vector3.right*(this.floorOffset-1);
                        Vector3 v = f - e.body.position;
                        balloonStone.Move(v.normalized, v.magnitude);
                    }
                    break;
                }
            }
        }
    }
}
