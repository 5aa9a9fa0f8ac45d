/*
 * Drives a 2D follow camera rig each LateUpdate. It picks a goal point and an orthographic size,
 * eases both toward the goal by springness × deltaTime, clamps the view inside room or level
 * bounds, and pushes the result to four cameras. Following uses a dead-zone state machine in
 * GetGoalPoint, FlyTo overrides it with a temporary target, and BeginControlCamera freezes all of
 * it. Quake and Shake add random offsets, and a coroutine switches registered ChamberSets and
 * Chambers on and off as cameraBounds, rewritten every frame, moves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


[ExecuteInEditMode]
public class Camcorder : MonoBehaviour
{
    /// <summary>
    /// Bit flags: STATE_OUT (0) means the target has not yet been seen, STATE_IN marks it as seen,
    /// and IN_X and IN_Y are ORed on while that axis is held inside the dead zone.
    /// </summary>
    private const int STATE_OUT = 0;
    private const int STATE_IN = 4;
    private const int STATE_IN_X = 8;
    private const int STATE_IN_Y = 16;

    public Transform target;

    [HideInInspector]
    public Rect levelBounds;
    [HideInInspector]
    public Rect roomBounds;
    [HideInInspector]
    public Vector4 cameraBounds;
    
    private int mState;

    #region CACHED OBJECTS
    static public Camcorder current;

    public Transform body;
    #endregion MEMBERS

    /// <summary>
    /// Dead-zone edges relative to the camera position: a target that enters inBounds pins that
    /// axis until it leaves the larger outBounds.
    /// </summary>
    private Rect inBounds = new Rect(0f, 0f, 0f, 0f);
    private Rect outBounds = new Rect(0f, 0f, 0f, 0f);
    public Vector3 targetOffset = new Vector3(0f, 2f, 0f);
    /// <summary>
    /// Fraction of the remaining gap covered per second of deltaTime; a value of 4 at 60 fps moves
    /// about 6.7% of the gap per frame.
    /// </summary>
    public float springness = 4f;
    private float mTemporarySpringness = 3f;
    /// <summary>
    /// Orthographic half-height in world units; SetCameraSize keeps it in step with the cameras.
    /// </summary>
    public float size = 6f;
    public float minSize = 6f;
    public float maxSize = 20f;

    // Size spring
    public float sizeSpringness;

    // Temporary target
    private Transform mTemporaryTarget;

    [HideInInspector]
    public bool lockX;
    [HideInInspector]
    public bool lockY;
    [HideInInspector]
    public float targetSize;

    #region PROPERTIES
    // PROPERTIES
    public float sizeInWidth
    {
        get
        {
            // Half-width: on a 1920×1080 screen a size of 6 gives 6 / 0.5625 ≈ 10.67.
            float screenRatio = (float)Screen.height / Screen.width;
            return (size / screenRatio);
        }
    }
    #endregion

    public Camera mainCamera;
    public Camera characterCamera;
    public Camera foregroundCamera;
    public Camera guiCamera;
    private Transform mDelayTarget;
    /// <summary>
    /// Set to 1 or 0 rather than counted, so one EndControlCamera undoes any number of
    /// BeginControlCamera calls.
    /// </summary>
    private int isControllingCamera = 0;

    #region ANIMATION METHODS
    /// <summary>
    /// The temporary target overrides following until Resume; a nonzero z on it requests a size of
    /// -z.
    /// </summary>
    public void FlyTo(Transform sender, float springness)
    {
        mTemporarySpringness = springness;
        mTemporaryTarget = sender;
    }

    public void Resume()
    {
        mTemporaryTarget = null;
    }

    public Vector3 WarpToPoint(Vector3 goalPoint)
    {
        // Besides stopping loops, this cancels any running quake and any pending delayed
        // SetTarget.
        StopAllCoroutines();
        mQuakeScale = 0f;

        float screenRatio;
        if (Application.isPlaying)
        {
            screenRatio = (float)Screen.height / Screen.width;
        }
        else
        {
            // In edit mode a 16:9 screen is assumed.
            screenRatio = 9f / 16f;
        }

        float sizeInWidth = size / screenRatio;

        Rect bounds = levelBounds;
        
        // The width cap uses levelBounds even when the room is chosen below.
        if (sizeInWidth > bounds.width / 2f)
        {
            sizeInWidth = bounds.width / 2f;
            size = sizeInWidth * screenRatio;
        }

        // The room counts only if it has width and contains the goal point, edges included.
        if (roomBounds.width > 0f && roomBounds.xMin <= goalPoint.x && goalPoint.x <= roomBounds.xMax && roomBounds.yMin <= goalPoint.y && goalPoint.y <= roomBounds.yMax)
        {
            bounds = roomBounds;
        }
        else
        {
            bounds = levelBounds;
        }
        
        // Y
        goalPoint.y = Mathf.Clamp(goalPoint.y, (bounds.yMin + size), (bounds.yMax - size));

        // X
        goalPoint.x = Mathf.Clamp(goalPoint.x, (bounds.xMin + sizeInWidth), (bounds.xMax - sizeInWidth));

        // The goal has just been clamped so the view stays inside bounds. Example: with level x
        // 0..100 and size 6 at 16:9, the half-width is 10.67, so a goal x of 5 became 10.67 and
        // the view edge sits on 0.
        body.position = goalPoint;

        // Restarts the chamber set refresh at the new position; StopAllCoroutines above ended the
        // loop from Start.
        if (mChamberSets != null)
        {
            StartCoroutine(StepReloadChamberSets());
        }

        return goalPoint;
    }

    public void SetTarget(Transform sender)
    {
        // mDelayTarget is always updated, so a delayed switch that is already pending lands on
        // this newest target.
        mDelayTarget = sender;

        // Re-targeting the same transform keeps the dead-zone state.
        if (target != sender)
        {
            target = sender;
            mState = STATE_OUT;
        }
    }

    public void SetTarget(Transform sender, float sec)
    {
        mDelayTarget = sender;

        if (sec == 0f)
        {
            if (target != sender)
            {
                target = sender;
                mState = STATE_OUT;
            }
        }
        else
        {
            StartCoroutine(StepSetDelayTarget(sec));
        }
    }

    /// <summary>
    /// Reads mDelayTarget when the wait ends, so the last SetTarget call wins; mState is reset even
    /// if the target did not change.
    /// </summary>
    IEnumerator StepSetDelayTarget(float sec)
    {
        yield return new WaitForSeconds(sec);

        target = mDelayTarget;
        mState = STATE_OUT;
    }

    public void ResetLock()
    {
        targetSize = 0f;
        lockX = false;
        lockY = false;
    }

    public void BeginControlCamera()
    {
        isControllingCamera = 1;
    }

    public void EndControlCamera()
    {
        isControllingCamera = 0;
    }

    public bool IsControllingCamera()
    {
        return (isControllingCamera > 0);
    }
    #endregion ANIMATION METHODS

    #region OTHER METHODS
    /// <summary>
    /// Hysteresis per axis. With the camera at x 10, inBounds x -1..1 and outBounds x -3..3, a
    /// target at 10.5 sets IN_X and holds the camera at x 10 until the target goes past 13 or 7.
    /// </summary>
    private Vector3 GetGoalPoint()
    {
        Vector3 originPoint = body.position;
        Vector3 goalPoint = target.position + targetOffset;

        if (mState == STATE_OUT)
        {
            // While the target has not yet been seen, the camera heads straight for it.
            if (!IsPointVisible(goalPoint))
            {
                return goalPoint;
            }

            // Once seen, mState stays nonzero, so visibility is not checked again until SetTarget
            // or an active FlyTo target resets it to STATE_OUT.
            mState = STATE_IN;
        }

        if (originPoint.x + inBounds.xMin < goalPoint.x && goalPoint.x < originPoint.x + inBounds.xMax)
        {
            mState |= STATE_IN_X;
        }

        if (originPoint.y + inBounds.yMin < goalPoint.y && goalPoint.y < originPoint.y + inBounds.yMax)
        {
            mState |= STATE_IN_Y;
        }

        if ((mState & STATE_IN_X) > 0)
        {   // X
            if (originPoint.x + outBounds.xMin < goalPoint.x && goalPoint.x < originPoint.x + outBounds.xMax)
            {
                goalPoint.x = originPoint.x;
            }
            else
            {
                // Subtraction clears the flag correctly only because this branch knows the flag is
                // set.
                mState -= STATE_IN_X;
            }
        }

        if ((mState & STATE_IN_Y) > 0)
        {   // Y
            if (originPoint.y + outBounds.yMin < goalPoint.y && goalPoint.y < originPoint.y + outBounds.yMax)
            {
                goalPoint.y = originPoint.y;
            }
            else
            {
                mState -= STATE_IN_Y;
            }
        }

        return goalPoint;
    }
    #endregion OTHER METHODS

    #region QUAKE
    // Shake
    private float mShakeScale = 0f;

    // Quake
    private float mQuakeScale = 0f;

    // QuakeId
    private int mQuakeId = 0;
    #endregion

    #region CHAMBER SETS
    private List<ChamberSet> mChamberSets;

    private int mLastChamberY = 0;
    private int mLastChamberX = 0;
    #endregion

    #region INTERNAL METHODS
    /// <summary>
    /// ExecuteInEditMode also runs this in the editor; returning here leaves the rig where it was
    /// placed.
    /// </summary>
    void LateUpdate()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        float dt = Time.deltaTime;
        Vector3 fp = body.position;
        Vector3 goalPoint = fp;
        Vector3 nextPoint = fp;

        float goalSize;
        Rect bounds = levelBounds;
        float springness = this.springness;
        float sizeSpringness = this.sizeSpringness;
        // A zero sizeSpringness makes size ease at the position rate.
        if (sizeSpringness == 0f)
        {
            sizeSpringness = springness;
        }

        float screenRatio = (float)Screen.height / Screen.width;
        float nextSize = size;
        float sizeInWidth = nextSize / screenRatio;

        // Clear Camera Quake
        mLastQuake = Vector3.zero;

        // Quake
        if (mQuakeScale > 0f)
        {
            // Each frame's quake offset is a unit vector at a random angle times mQuakeScale,
            // applied later by SetCameraSize.
            Vector3 quakeDirection = Quaternion.Euler(0, 0, UnityEngine.Random.value * 360f) * Vector3.up;
            mLastQuake += mQuakeScale * quakeDirection;
        }

        if (!IsControllingCamera())
        {   // Camera is not controlled externally
            if (mTemporaryTarget != null)
            {   // camera is flying to another point

                // Goal Point
                goalPoint = mTemporaryTarget.position;
                // A temporary target with z of -8 asks for size 8, and a z of 0 keeps the current
                // size. Room bounds and the minSize/maxSize limits are skipped on this path.
                if (goalPoint.z != 0.0f)
                {
                    goalSize = -mTemporaryTarget.position.z;
                }
                else
                {
                    goalSize = size;
                }

                springness = mTemporarySpringness;
                bounds = levelBounds;
                // Resetting to STATE_OUT makes following re-check visibility after Resume.
                mState = STATE_OUT;
            }
            else
            {   // Camera is follow target
                // With no target, the goal stays at the current position.
                if (target != null)
                {
                    goalPoint = GetGoalPoint();
                }

                if (roomBounds.width > 0f)
                {
                    bounds = roomBounds;
                }
                else
                {
                    bounds = levelBounds;
                }

                // Goal Size
                if (targetSize != 0f)
                {
                    goalSize = targetSize;
                }
                else
                {
                    goalSize = Mathf.Clamp(size, minSize, maxSize);
                }

                // Repeats the clamp so that targetSize is also held within minSize..maxSize.
                if (goalSize < minSize)
                {
                    goalSize = minSize;
                }
                else if (goalSize > maxSize)
                {
                    goalSize = maxSize;
                }
            }


            // SHAKE
            if (mShakeScale > 0f)
            {
                // Jitters the goal by up to half of mShakeScale on each axis every frame; the
                // easing below smooths the jitter.
                goalPoint += new Vector3((UnityEngine.Random.value - 0.5f) * mShakeScale, (UnityEngine.Random.value - 0.5f) * mShakeScale);
            }
            // CHECK BOUNDS
            float limitHeight = bounds.height / 2f;
            // The size must fit the bounds in both directions. Bounds of 40×20 at 16:9 allow a
            // height of 10 and a width-derived 20 × 0.5625 = 11.25, so size is capped at 10.
            float limitWidth = bounds.width / 2f;

            // HEIGHT
            goalSize = Mathf.Min(goalSize, limitHeight);

            // WIDTH
            goalSize = Mathf.Min(goalSize, (limitWidth * screenRatio));
            if (goalSize > (bounds.height / 2f))
            {
                goalSize = (bounds.height / 2f);
            }

            sizeInWidth = goalSize / screenRatio;
            if (sizeInWidth > (bounds.width / 2f))
            {
                sizeInWidth = (bounds.width / 2f);
                goalSize = sizeInWidth * screenRatio;
            }

            // CALCULATE NEW BOUNDS
            nextSize = Mathf.Lerp(size, goalSize, sizeSpringness * dt);
            // nextSize has just eased by sizeSpringness × dt. Lerp clamps that factor to 1, so a
            // long frame snaps straight to the goal size.
            sizeInWidth = nextSize / screenRatio;

            // Y
            goalPoint.y = Mathf.Clamp(goalPoint.y, (bounds.yMin + nextSize), (bounds.yMax - nextSize));
            // X
            goalPoint.x = Mathf.Clamp(goalPoint.x, (bounds.xMin + sizeInWidth), (bounds.xMax - sizeInWidth));

            // POINT
            nextPoint = Vector3.Lerp(fp, goalPoint, springness * dt);

            // Y
            nextPoint.y = Mathf.Clamp(nextPoint.y, (levelBounds.yMin + nextSize), (levelBounds.yMax - nextSize));
            // X
            nextPoint.x = Mathf.Clamp(nextPoint.x, (levelBounds.xMin + sizeInWidth), (levelBounds.xMax - sizeInWidth));

            // SET CAMERA SIZE
            SetCameraSize(nextSize);
        }

        // The eased point was clamped to levelBounds, not to the room, so easing into a room can
        // briefly show outside it but never outside the level. Under external control none of that
        // ran: only z is flattened and cameraBounds refreshed from the current size.
        nextPoint.z = 0f;
        body.position = nextPoint;

        // UPDATE CAMERA BOUNDS
        Vector3 extend = nextPoint + new Vector3(sizeInWidth, nextSize);
        Vector3 compress = nextPoint - new Vector3(sizeInWidth, nextSize);
        // Example: position (10, 5) and size 6 at 16:9 give (-0.67, -1, 20.67, 11).
        cameraBounds = new Vector4(compress.x, compress.y, extend.x, extend.y);

        // FIXED LAYER
        if (fixedLayer != null)
        {
            float layerZ = fixedLayer.localPosition.z;
            float fixedSize = nextSize * mFixedScale;
            fixedLayer.localPosition = new Vector3(0f, fixedSize / 4f, layerZ);
            fixedLayer.localScale = new Vector3(sizeInWidth * mFixedScale * 1.01f, fixedSize * 0.55f);
        }
    }

    float mLastOrthographicSize = 0;
    float mLastFieldOfView = 0;

    /// <summary>
    /// Returns the perspective field of view that shows the same half-height as size at 15 units
    /// away, the distance at which SetCameraSize places the camera bodies. Size 15 gives 2 ×
    /// atan(1) = 90°. The result is cached until size changes.
    /// </summary>
    float GetPerspectiveFieldOfView(float size)
    {
        if (mLastOrthographicSize != size)
        {
            mLastOrthographicSize = size;
            mLastFieldOfView = Mathf.Atan(mLastOrthographicSize / 15f) * Mathf.Rad2Deg * 2.0f;
        }
        return (mLastFieldOfView);
    }

    public void SetCameraSize(float nextSize)
    {
        size = nextSize;

        // Expects all four cameras to be assigned, since each is written without a null check;
        // only main and foreground get the field of view.
        guiCamera.orthographicSize = size;
        mainCamera.orthographicSize = size;
        foregroundCamera.orthographicSize = size;
        characterCamera.orthographicSize = size;

        // For non orthographic camera
        Vector3 goalLocal3D = new Vector3(mLastQuake.x, mLastQuake.y, -15f);

        // Find Field of View
        float fieldOfView = GetPerspectiveFieldOfView(size);

        mainCamera.fieldOfView = fieldOfView;
        foregroundCamera.fieldOfView = fieldOfView;

        // The quake shows as a local offset of the camera bodies, so the rig's body.position and
        // cameraBounds stay unshaken.
        mMainCameraBody.localPosition = goalLocal3D;
        mForegroundCameraBody.localPosition = goalLocal3D;
        mGuiCameraBody.localPosition = goalLocal3D;
        mCharacterCameraBody.localPosition = goalLocal3D;
    }

    /// <summary>
    /// extend widens every side of cameraBounds; a negative value shrinks it.
    /// </summary>
    public bool IsPointVisible(Vector3 point, float extend)
    {
        return (cameraBounds.x - extend <= point.x && point.x <= cameraBounds.z + extend
            && cameraBounds.y - extend <= point.y && point.y <= cameraBounds.w + extend);
    }

    public bool IsPointVisible(Vector3 point)
    {
        return (cameraBounds.x <= point.x && point.x <= cameraBounds.z
            && cameraBounds.y <= point.y && point.y <= cameraBounds.w);
    }

    public void Shake(float scale)
    {
        mShakeScale = scale;
    }

    public void Quake(float scale, float sec)
    {
        StartCoroutine(StepQuake(scale, sec));
    }

    IEnumerator StepQuake(float scale, float sec)
    {
        // Each call takes a new id, and earlier quake coroutines exit on the mismatch, so only the
        // latest quake runs.
        mQuakeId = (mQuakeId + 1) % 1024;

        int pk = mQuakeId;
        float timer = 0f;
        float progress;

        float start = scale;
        while (true)
        {
            if (pk != mQuakeId)
            {
                yield break;
            }

            timer += Time.deltaTime;
            progress = Mathf.Clamp01(timer / sec);

            // Linear decay: a scale of 1 over 2 s is 0.5 after 1 s.
            mQuakeScale = Mathf.Lerp(start, 0f, progress);

            if (progress < 1f)
            {
                yield return null;
            }
            else
            {
                break;
            }
        }

        mQuakeScale = 0f;
    }

    public Transform GetTarget()
    {
        return target;
    }

    /// <summary>
    /// Unlike SetTarget, this leaves mState and mDelayTarget untouched, so dead-zone holds carry
    /// over to the new target.
    /// </summary>
    public void SetQuickTarget(Transform sender)
    {
        target = sender;
    }

    public void SetLevelBounds(Rect bound)
    {
        levelBounds = bound;
    }

    public void SetRoomBounds(Rect bound)
    {
        roomBounds = bound;
    }

    public void SetLockX(bool value)
    {
        lockX = value;
    }

    public void SetLockY(bool value)
    {
        lockY = value;
    }

    // -- EDITOR METHODS --
    void GizmosDrawXBounds(Rect bounds, Vector3 center)
    {
        Gizmos.DrawLine(center + new Vector3(bounds.xMin, bounds.yMin), center + new Vector3(bounds.xMax, bounds.yMin));
        Gizmos.DrawLine(center + new Vector3(bounds.xMin, bounds.yMax), center + new Vector3(bounds.xMax, bounds.yMax));
    }

    void GizmosDrawYBounds(Rect bounds, Vector3 center)
    {
        Gizmos.DrawLine(center + new Vector3(bounds.xMin, bounds.yMin), center + new Vector3(bounds.xMin, bounds.yMax));
        Gizmos.DrawLine(center + new Vector3(bounds.xMax, bounds.yMin), center + new Vector3(bounds.xMax, bounds.yMax));
    }

    void OnDrawGizmosSelected()
    {
        Vector3 position = transform.position;

        Color color = Color.green;
        color.a = 0.5f;
        Gizmos.color = color;

        GizmosDrawXBounds(inBounds, position);
        GizmosDrawXBounds(outBounds, position);
        GizmosDrawYBounds(inBounds, position);
        GizmosDrawYBounds(outBounds, position);

        if ((mState & STATE_IN_X) > 0)
        {
            color.a = 1.0f;
            Gizmos.color = color;
            GizmosDrawXBounds(inBounds, position);
        }

        if ((mState & STATE_IN_Y) > 0)
        {
            color.a = 1.0f;
            Gizmos.color = color;
            GizmosDrawYBounds(inBounds, position);
        }
    }
    #endregion INTERNAL METHODS

    #region PERSPECTIVE
    // PERSPECTIVE
    public Transform fixedLayer;
    private float mFixedScale;

    private Vector3 mLastQuake;

    // CACHED BODIES
    private Transform mGuiCameraBody;
    private Transform mCharacterCameraBody;
    private Transform mMainCameraBody;
    private Transform mForegroundCameraBody;

    private void ReloadData()
    {
        if (fixedLayer != null)
        {
            // A layer at local z 0 gets 2 and one at z 15 gets 4, growing with (15 + z) / 15, the
            // same 15-unit distance used for the field of view.
            mFixedScale = ((15f + fixedLayer.localPosition.z) / 15f) * 2f;
        }
        else
        {
            mFixedScale = 1f;
        }
    }
    #endregion PERSPECTIVE

    public void Awake()
    {
        // The last Camcorder to wake becomes current; ChamberSet.Awake registers through it.
        current = this;

        if (body == null)
        {
            body = transform;
        }

        if (LevelAttributes.current != null)
        {
            SetLevelBounds(LevelAttributes.current.bounds);
        }

        // Each assigned camera gets orthographic transparency sorting and has its transform cached
        // for SetCameraSize.
        if (mainCamera)
        {
            mainCamera.transparencySortMode = TransparencySortMode.Orthographic;
            mMainCameraBody = mainCamera.transform;
        }
        if (characterCamera)
        {
            characterCamera.transparencySortMode = TransparencySortMode.Orthographic;
            mCharacterCameraBody = characterCamera.transform;
        }
        if (guiCamera)
        {
            guiCamera.transparencySortMode = TransparencySortMode.Orthographic;
            mGuiCameraBody = guiCamera.transform;
        }
        if (foregroundCamera)
        {
            foregroundCamera.transparencySortMode = TransparencySortMode.Orthographic;
            mForegroundCameraBody = foregroundCamera.transform;

            if (mainCamera)
            {
                foregroundCamera.fieldOfView = mainCamera.fieldOfView;
            }
        }


        ReloadData();
    }

    /// <summary>
    /// Runs after one frame; if no set has registered by then, the loop is never started from here.
    /// </summary>
    IEnumerator Start()
    {
        // Loading Everything
        yield return null;

        // Load chambers
        if (mChamberSets != null)
        {
            StartCoroutine(StepReloadChamberSets());
        }
    }

    #region CHAMBER METHODS
    public void AddChamberSet(ChamberSet chamberSet)
    {
        if (mChamberSets == null)
        {
            mChamberSets = new List<ChamberSet>();
        }

        mChamberSets.Add(chamberSet);
    }

    /// <summary>
    /// Polls every frame and reworks activation only when the floored lower-left corner of
    /// cameraBounds enters a new whole-unit cell. Since it starts from (0, 0), a camera whose
    /// corner floors there triggers no pass until it moves.
    /// </summary>
    IEnumerator StepReloadChamberSets()
    {
        int chamberY;
        int chamberX;

        int totalChamberSets;
        int totalChambers;

        ChamberSet chamberSet;
        Chamber chamber;
        Rect chamberSetBounds;
        Rect chamberBounds;
        bool requireSet;
        bool requireChamber;
        

        while (true)
        {
            chamberX = Mathf.FloorToInt(cameraBounds.x);
            chamberY = Mathf.FloorToInt(cameraBounds.y);

            if (mLastChamberX != chamberX || mLastChamberY != chamberY)
            {   // Camera Moved
                mLastChamberX = chamberX;
                mLastChamberY = chamberY;

                totalChamberSets = mChamberSets.Count;
                for (int i=totalChamberSets-1; i>=0; i--)
                {   // For each ChamberSet
                    chamberSet = mChamberSets[i];
                    chamberSetBounds = chamberSet.bounds;

                    // Check if we should load this chamber set?
                    requireSet = true;

                    // A lone set is always kept active; visibility is tested only when there are
                    // several sets.
                    if (totalChamberSets > 1)
                    {   // we need to check if set is on screen.
                        // Overlap test: a rectangle is off screen only when it lies wholly left,
                        // right, below or above cameraBounds; touching edges count as visible.
                        if (chamberSetBounds.xMax < cameraBounds.x || cameraBounds.z < chamberSetBounds.xMin)
                        {   // Not Visible
                            requireSet = false;
                        }

                        if (chamberSetBounds.yMax < cameraBounds.y || cameraBounds.w < chamberSetBounds.yMin)
                        {   // Not Visible
                            requireSet = false;
                        }
                    }

                    if (requireSet)
                    {   // we need set, check chambers

                        totalChambers = chamberSet.chambers.Length;
                        for (int j=totalChambers-1; j>=0; j--)
                        {
                            chamber = chamberSet.chambers[j];
                            chamberBounds = chamber.bounds;

                            requireChamber = true;
                            if (chamberBounds.xMax < cameraBounds.x || cameraBounds.z < chamberBounds.xMin)
                            {   // Not Visible
                                requireChamber = false;
                            }

                            if (chamberBounds.yMax < cameraBounds.y || cameraBounds.w < chamberBounds.yMin)
                            {   // Not Visible
                                requireChamber = false;
                            }
                            
                            if (chamber.gameObject.activeSelf != requireChamber)
                            {
                                chamber.gameObject.SetActive(requireChamber);

                                // At most one chamber or set is switched on per frame, while
                                // switching off never waits. Later tests read cameraBounds live,
                                // so a pass spread over several frames uses the newest view.
                                if (requireChamber)
                                {   // Chamber need to be active
                                    yield return null; // wait for a frame!
                                }
                            }
                        }

                        // The set itself is activated only after its chambers have been switched.
                        if (!chamberSet.gameObject.activeSelf)
                        {
                            chamberSet.gameObject.SetActive(true);
                            yield return null;  // wait for a frame
                        }
                    }
                    else
                    {   // Deactivate
                        if (chamberSet.gameObject.activeSelf)
                        {
                            chamberSet.gameObject.SetActive(false);
                        }
                    }
                }
            } 
            else
            {
                yield return null; // wait for a frame to check again.
            }
        }
    }
    #endregion CHAMBER METHODS
}
