/*
 * Animates a spline-shaped spore that morphs between authored shapes, wobbles at random, and can
 * shrink away along a line toward its origin. The public value field is rounded to pick an entry
 * of states. Each spline point and particle then eases toward that state's layout. Update writes
 * the eased points, plus per-point random offsets, into the spline before rebuilding the mesh.
 * Contract starts a shrink: a line from the state's tip collapses to the origin, points slide onto
 * it, the fill fades, and particles outside a collapsing frame stop; WarpToState or Uncontract
 * snap back to a state.
 */
using UnityEngine;
using System.Collections;

public class RageSpore : FastSpline
{
	/// <summary>
	/// mState takes one of these values; LERPING returns to IDLE when nothing moves, and
	/// CONTRACTING ends in CONTRACTED, which only WarpToState leaves.
	/// </summary>
	const int STATE_IDLE = 0;
	const int STATE_LERPING = 1;
	const int STATE_CONTRACTING = 2;
	const int STATE_CONTRACTED = 3;

	/// <summary>
	/// Random offsets pick new targets every three seconds; the strengths bound their length, so
	/// control handles wobble less than points.
	/// </summary>
	const float RANDOM_OFFSET_DURATION = 3.0f;
	const float RANDOM_CONTROL_OFFSET_STRENGTH = 0.2f;
	const float RANDOM_POINT_OFFSET_STRENGTH = 1.0f;

	/// <summary>
	/// Speeds are in units per second: a state change eases each point over distance / 1 seconds,
	/// capped at 4, and a contraction lasts tip length / 2 seconds.
	/// </summary>
	const float LERPING_SPEED = 1.0f;
	const float CONTRACT_LERPING_SPEED = 2.0f;

	public Transform contractTip;
	/// <summary>
	/// Rounded to an index into states; Update reacts only when it differs from the last value seen
	/// and the spore isn't contracting.
	/// </summary>
	[HideInInspector] public float value;
	public RageSporeState[] states;
	[HideInInspector] public RageSporeParticle[] particles;
	[HideInInspector] public bool isRegistered;

	/// <summary>
	/// Eases a vector from source to destination in two halves through mMiddle, speeding up toward
	/// the midpoint and slowing down after it.
	/// </summary>
	public class LerpingVector3
	{
		public Vector3 source;
		public Vector3 destination;
		public Vector3 current;
		
		Vector3 mMiddle;
		float mLerpTime;
		float mTimer;

		public bool isLerping;

		public LerpingVector3(){}
		
		public Vector3 Position
		{
			get { return current; }
		}

		public void UpdateLerping(float dt)
		{
			if (isLerping)
			{
				mTimer += dt;
				// Example: progress 0.25 gives t 0.5 in the first half, putting current a quarter
				// of the way to mMiddle; progress 0.75 gives t 0.5 in the second half, three
				// quarters of the way from mMiddle to destination.
				float progress = Mathf.Clamp01(mTimer / mLerpTime);

				if (progress < 0.5f)
				{
					float progressForFirstPhase = progress * 2.0f;
					Vector3 temp = Vector3.Lerp(source, mMiddle, progressForFirstPhase);
					current = Vector3.Lerp(source, temp, progressForFirstPhase);
				}
				else
				{
					float progresSecondPhase = progress * 2.0f - 1.0f;
					Vector3 temp = Vector3.Lerp(mMiddle, destination, progresSecondPhase);
					current = Vector3.Lerp(temp, destination, progresSecondPhase);
				}

				if (progress >= 1.0f)
					isLerping = false;
			}
		}

		/// <summary>
		/// Retargets mid-flight without restarting the timer; the midpoint is recomputed only
		/// during the first half, because after it the curve no longer passes through mMiddle.
		/// </summary>
		public void UpdateDestination(Vector3 value)
		{
			destination = value;
			
			// mid point is used as a tmp point
			// after the contracting line is changed
			// updating middle point accordingly is needed
			if (mTimer/mLerpTime < 0.5f)
				mMiddle = (source + destination) / 2.0f;
		}

		/// <summary>
		/// Starts the new ease from wherever current is now, so interrupting a running ease
		/// continues without a jump.
		/// </summary>
		public void LerpTo(Vector3 newDestination, float lerpTime)
		{
			source = current;
			destination = newDestination;

			mMiddle = (source + destination) / 2.0f;
			
			mLerpTime = lerpTime;
			mTimer = 0.0f;
			isLerping = true;
		}

		/// <summary>
		/// Places the vector with no ease; clearing isLerping keeps UpdateLerping from dividing by
		/// the zero lerp time.
		/// </summary>
		public void HardSet(Vector3 value)
		{
			source = value;
			destination = value;
			current = value;

			mLerpTime = 0.0f;
			mTimer = 0.0f;
			isLerping = false;
		}
	}

	/// <summary>
	/// Bundles a spline point and its two handles so they can be eased, copied into, or added onto
	/// a RageSplinePoint together.
	/// </summary>
	public class RagePointData
	{
		public LerpingVector3 inControl;
		public LerpingVector3 outControl;
		public LerpingVector3 point;

		public RagePointData()
		{
			inControl = new LerpingVector3();
			outControl = new LerpingVector3();
			point = new LerpingVector3();
		}

		public Vector3 Position {
			get { return point.Position; }
		}

		/// <summary>
		/// Only the point's flag is checked; handles started by the same LerpTo get the same time
		/// and dt, so they finish in the same frame.
		/// </summary>
		public bool IsLerping()
		{
			return point.isLerping;
		}

		public void Import(RageSplinePoint rsp)
		{
			inControl.HardSet(rsp.inCtrl);
			outControl.HardSet(rsp.outCtrl);
			point.HardSet(rsp.point);
		}

		public void Import(Vector3 inControl, Vector3 outControl, Vector3 point)
		{
			this.inControl.HardSet(inControl);
			this.outControl.HardSet(outControl);
			this.point.HardSet(point);
		}

		public void Export(RageSplinePoint rsp)
		{
			rsp.inCtrl = inControl.Position;
			rsp.outCtrl = outControl.Position;
			rsp.point = point.Position;
		}
		
		/// <summary>
		/// Used for offsets; the rate form scales them, for example by 0.5 halfway through a
		/// contraction.
		/// </summary>
		public void AddTo(RageSplinePoint rsp)
		{
			rsp.inCtrl += inControl.Position;
			rsp.outCtrl += outControl.Position;
			rsp.point += point.Position;
		}

		public void AddTo(RageSplinePoint rsp, float rate)
		{
			rsp.inCtrl += inControl.Position * rate;
			rsp.outCtrl += outControl.Position * rate;
			rsp.point += point.Position * rate;
		}

		public void LerpTo(RageSplinePoint rsp,  bool lerpControlPoint, float lerpTime)
		{
			LerpTo(rsp.inCtrl, rsp.outCtrl, rsp.point, lerpControlPoint, lerpTime);
		}
		
		/// <summary>
		/// With lerpControlPoint false, the handles keep their current value or ease and only the
		/// point moves.
		/// </summary>
		public void LerpTo(Vector3 inControl, Vector3 outControl, Vector3 point, bool lerpControlPoint, float lerpTime)
		{
			if (lerpControlPoint)
			{
				this.inControl.LerpTo(inControl, lerpTime);
				this.outControl.LerpTo(outControl, lerpTime);
			}

			this.point.LerpTo(point, lerpTime );
		}

		public void UpdateLerping(float dt)
		{
			inControl.UpdateLerping(dt);
			outControl.UpdateLerping(dt);
			point.UpdateLerping(dt);
		}
	}

	/// <summary>
	/// One entry per spline point holds the shape before offsets; offsets exist only from index 1,
	/// so point 0 never wobbles.
	/// </summary>
	RagePointData[] mRageSplinePoints;
	RagePointData[] mRageSplinePointOffsets;

	/// <summary>
	/// A segment from the origin to a tip that shrinks to zero during a contraction; points are
	/// projected onto it.
	/// </summary>
	LerpingVector3 mContractingLine;

	int mSporeStateIndex;

	float mSporeInitialOpacity;
	float mSporeOpacity;
	
	int mState;
	
	/// <summary>
	/// The opacity lost per second while contracting, chosen so the fill reaches zero when the line
	/// does.
	/// </summary>
	float mContractFadingSpeed;

	public Transform body;
	public Vector4 frame;

	/// <summary>
	/// Re-enabling restores the emitters to match the state: silent once contracted, playing
	/// otherwise.
	/// </summary>
	void OnEnable() {
		if (mState == STATE_CONTRACTED) {
			for (int j=particles.Length-1; j>=0; j--) {
				particles[j].emitter.Stop(true);
			}
		} else {
			for (int j=particles.Length-1; j>=0; j--) {
				particles[j].emitter.Play(true);
			}
		}
	}
	
	/// <summary>
	/// Registers with World and builds point data from the spline as authored; the null check keeps
	/// a repeated call from rebuilding that data.
	/// </summary>
	void Awake()
	{
		mAwaked = true;

		// A random start staggers the one-in-three idle updates across spores.
		mSkip = Random.Range(0, 5);

		World.current.AddSpore(this);

		mContractingLine = new LerpingVector3();

		mSporeOpacity = rageSpline.fillColor1.a;
		mSporeInitialOpacity = mSporeOpacity;

		if (mRageSplinePoints == null)
		{
			int count = rageSpline.spline.points.Length;

			mRageSplinePoints = new RagePointData[count];
			mRageSplinePointOffsets = new RagePointData[count];

			for (int i = 0; i < count; i++)
			{
				mRageSplinePoints[i] = new RagePointData();
				mRageSplinePoints[i].Import(rageSpline.spline.points[i]);

				if (i > 0)
				{
					mRageSplinePointOffsets[i] = new RagePointData();
					// Random first durations from 0 to 3 seconds keep the offsets from retargeting
					// in step.
					RandomlyLerpOffset(i, RANDOM_OFFSET_DURATION * Random.value);
				}
			}
		}
	}
	
	float mLastValue;
	int mLastSporeStateIndex;

	float mTimer;
	int mSkip;
	bool mAwaked;
	
	void Update()
	{
		bool inScene = true;

		Vector4 camFrame = World.camera.cameraBounds;
		
		// Both frames are (xmin, ymin, xmax, ymax), and the spore is off screen when they don't
		// overlap. Off screen, offsets stop advancing, idle work is skipped and the mesh isn't
		// rebuilt.
		if (frame.z < camFrame.x ||
			camFrame.z < frame.x ||
			frame.w < camFrame.y ||
			camFrame.w < frame.y)
			inScene = false;

		float dt = Time.deltaTime;

		if (mLastValue != value && mState != STATE_CONTRACTING && mState != STATE_CONTRACTED)
		{
			mLastValue = value;
			// Example: value 1.4 picks state 1 and 1.6 picks state 2; a change that keeps the same
			// rounded index only updates mLastValue.
			mLastSporeStateIndex = Mathf.RoundToInt(mLastValue);

			if (mSporeStateIndex != mLastSporeStateIndex)
			{
				mSporeStateIndex = mLastSporeStateIndex;

				RageSporeState state = states[mSporeStateIndex];
				
				int pointCount = mRageSplinePoints.Length;
				
				// Point 0 stays in place; only points from index 1 move to the new state.
				for (int i = 1; i < pointCount; i++)
				{
					RageSplinePoint splinePoint = state.points[i];
					RagePointData rpd = mRageSplinePoints[i];
					
					// Example: a point 2.5 units away eases for 2.5 seconds, and one 6 units away
					// eases for the 4-second cap.
					float lerpTime = Vector3.Distance(rpd.Position, splinePoint.point) / LERPING_SPEED;
					
					if (lerpTime > 4.0f)
						lerpTime = 4.0f;
					
					rpd.LerpTo(splinePoint, true, lerpTime);
				}

				int particleCount = particles.Length;
				for (int i = 0; i < particleCount; i++)
				{
					// The xyz of each entry is the particle's local position; w is its radius,
					// which the distance ignores.
					Vector4 pst = state.particles[i];
					RageSporeParticle particle = particles[i];

					float lerpTime = Vector3.Distance(particles[i].body.localPosition, pst) / LERPING_SPEED;
					
					if (lerpTime > 4.0f)
						lerpTime = 4.0f;
					
					particle.LerpTo(pst, lerpTime);

					if (!particle.emitter.isPlaying)
						particle.emitter.Play();
				}

				mState = STATE_LERPING;
			}
		}

		if (mState == STATE_CONTRACTING)
		{
			// The fade speed makes opacity reach zero when the timer reaches mContractLerpingTime;
			// for example, opacity 0.9 over 3 seconds loses 0.3 per second.
			SetAlpha(Mathf.Clamp01(mSporeOpacity - mContractFadingSpeed * dt));
			mContractingLine.UpdateLerping(dt);
			// Each frame, destinations move onto the shrunken line, so points chase it while they
			// ease.
			UpdateDestinationToNearestContractingLinePoint();

			mTimer += dt;
			float progress = Mathf.Clamp01(mTimer / mContractLerpingTime);
			// Offsets fade with the contraction: full at the start, half at midway, none at the
			// end.
			float offsetRate = 1.0f - progress;

			bool isContractingLerping = false;
			
			int count = mRageSplinePoints.Length;
			// Unlike the other states, this loop includes point 0, which Contract sent toward the
			// origin.
			for (int i = 0; i < count; i++)
			{
				
				RageSplinePoint splinePoint = rageSpline.spline.points[i];
				RagePointData rpd = mRageSplinePoints[i];
				
				if (rpd.IsLerping())
				{
					rpd.UpdateLerping(dt);
					isContractingLerping = true;
				}
				
				rpd.Export(splinePoint);
				
				if (i > 0)
				{
					RagePointData offsetPointData = mRageSplinePointOffsets[i];
					
					if (!offsetPointData.IsLerping()) {

						RandomlyLerpOffset(i, RANDOM_OFFSET_DURATION);
					}

					if (inScene)
						offsetPointData.UpdateLerping(dt);

					offsetPointData.AddTo(splinePoint, offsetRate);
				}
			}

			// check if the particles are still inside the shrinking frame

			RageSporeState state = states[mLastSporeStateIndex];
			float framex = body.position.x;
			float framey = body.position.y;
			// The test frame starts halfway from the state's frame to the body position and
			// collapses onto that position at progress 0.5; any particle inside it keeps the
			// contraction going.
			Vector4 expandedFrame = Vector4.Lerp(state.frame, new Vector4(framex, framey, framex, framey), Mathf.Clamp01(progress + 0.5f));
			
			int particleCount = particles.Length;
			for (int i = particleCount - 1; i >= 0; i--)
			{
				RageSporeParticle particle = particles[i];
				if (expandedFrame.x <= particle.body.position.x 
					&& particle.body.position.x <= expandedFrame.z
					&& expandedFrame.y <= particle.body.position.y 
					&& particle.body.position.y <= expandedFrame.w)
				{
					isContractingLerping = true;
				}
				else
				{
					if (particle.emitter.isPlaying)
						particle.emitter.Stop(true);
				}
			}

			// The contraction ends only when no point is easing and every particle has left the
			// frame; then all emitters stop.
			if (!isContractingLerping)
			{
				for (int i = particleCount - 1; i >= 0; i--)
				{
					RageSporeParticle particle = particles[i];
					particle.emitter.Stop(true);
				}
				mState = STATE_CONTRACTED;
			}
		}
		else if (mState != STATE_CONTRACTED && mState == STATE_LERPING)
		{
			bool isLerping = false;
			
			int count = mRageSplinePoints.Length;
			for (int i = 1; i < count; i++)
			{
				RageSplinePoint splinePoint = rageSpline.spline.points[i];
				RagePointData rpd = mRageSplinePoints[i];
				
				if (rpd.IsLerping())
				{
					rpd.UpdateLerping(dt);
					isLerping = true;
				}
				
				rpd.Export(splinePoint);

				RagePointData offsetPointData = mRageSplinePointOffsets[i];
				
				if (!offsetPointData.IsLerping()) {

					RandomlyLerpOffset(i, RANDOM_OFFSET_DURATION);
				}
				
				if (inScene)
					offsetPointData.UpdateLerping(dt);


				offsetPointData.AddTo(splinePoint);
			}
			
			int particleCount = particles.Length;
			for (int i = 0; i < particleCount; i++)
			{
				RageSporeParticle particle = particles[i];
				if (particle.IsLerping())
				{
					particle.UpdateLerping(dt);
					isLerping = true;

					Vector3 position = particle.currentValue;
					// Particles are placed at a fixed depth whatever z the state holds.
					position.z = -0.2f;
					particle.body.localPosition = position;
				}
			}
			
			if (!isLerping)
			{
				mState = STATE_IDLE;
			}
		}
		else if (mState == STATE_IDLE)
		{
			if (!inScene)
				return;

			// On screen, idle spores update only every third frame; offsets advance by just that
			// frame's dt, so idle wobble runs at about a third of real-time speed.
			mSkip = (mSkip+1) % 3;
		
			if (mSkip != 0)
				return;

			int count = mRageSplinePoints.Length;
			for (int i = 1; i < count; i++)
			{
				RageSplinePoint splinePoint = rageSpline.spline.points[i];
				RagePointData rpd = mRageSplinePoints[i];
				
				rpd.Export(splinePoint);
				
				RagePointData offsetPointData = mRageSplinePointOffsets[i];
				
				if (!offsetPointData.IsLerping()) {
					RandomlyLerpOffset(i, RANDOM_OFFSET_DURATION);
				}
				offsetPointData.UpdateLerping(dt);
				
				offsetPointData.AddTo(splinePoint);
			}
		}

		if (!inScene)
			return;
	
		GenerateMesh();
	}



	/// <summary>
	/// Returns the tip vector stored with the current state, not the position of the contractTip
	/// transform.
	/// </summary>
	public Vector3 GetContractTip()
	{
		return states[mLastSporeStateIndex].contractTip;
	}

	/// <summary>
	/// Keeps mSporeOpacity in step with the fill, so a later contraction fades from the value
	/// actually shown.
	/// </summary>
	public void SetAlpha(float alpha)
	{
		mSporeOpacity = alpha;
		rageSpline.fillColor1.a = alpha;
	}

	public Coroutine Fade(float alpha, float sec)
	{
		return StartCoroutine(StepFade(alpha, sec));
	}
	
	/// <summary>
	/// Eases the whole fill colour toward the target alpha; with sec 0, the first frame with
	/// non-zero time already reaches progress 1 and ends.
	/// </summary>
	IEnumerator StepFade(float alpha, float sec)
	{
		float timer = 0.0f;
		Color startColor = rageSpline.fillColor1;
		Color endColor = rageSpline.fillColor1;
		endColor.a = alpha;
		
		while (true)
		{
			timer += Time.deltaTime;
			
			float progress = Mathf.Clamp01(timer / sec);
			rageSpline.fillColor1 = Color.Lerp(startColor, endColor, progress);
			mSporeOpacity = rageSpline.fillColor1.a;
			
			if (progress >= 1.0f)
				break;
			
			yield return null;
		}
	}

	/// <summary>
	/// Hit test: only an active, non-contracting spore counts; the current state's frame is a quick
	/// reject, and then any particle circle in the xy plane decides.
	/// </summary>
	public bool IsInSpore(Vector3 position)
	{
		if (mState == STATE_CONTRACTED)
			return false;

		if (mState == STATE_CONTRACTING)
			return false;

		if (!SMMTools.GetActive(gameObject))
			return false;

		Vector4 rectangle = states[mLastSporeStateIndex].frame;
		
		if (rectangle.x <= position.x && position.x <= rectangle.z
		    && rectangle.y <= position.y && position.y <= rectangle.w)
		{
			
			int particleCount = particles.Length;
			for (int i = particleCount - 1; i >= 0; i--)
			{
				RageSporeParticle particle = particles[i];
				Vector3 distance = particle.body.position - position;
				distance.z = 0.0f;

				if (distance.sqrMagnitude <= particle.squaredRadius)
				    return true;
			}
		}
		return false;
	}

	public void WarpToState(int index)
	{
		if (!mAwaked)
			Awake();

		// Only the upper bound is checked; the error names the highest valid index.
		if (index >= states.Length)
		{
			Debug.LogError("Spore index out of range! (valid up to : " + (states.Length-1) + ")");
			return;
		}

		value = index;
		mLastValue = value;
		mLastSporeStateIndex = index;

		mSporeStateIndex = index;

		SetAlpha(mSporeInitialOpacity);

		RageSporeState state = states[index];

		// Snaps every point, including point 0, with no ease, and writes it straight into the
		// spline.
		for (int i = mRageSplinePoints.Length-1; i >= 0; i--)
		{
			RagePointData rpd = mRageSplinePoints[i];
			RageSplinePoint splinePoint = rageSpline.spline.points[i];
			
			rpd.Import(state.points[i]);
			rpd.Export(splinePoint);
		}
		
		for (int i = particles.Length-1; i >= 0; i--) {
			RageSporeParticle p = particles[i];
			
			// Clearing removes particles left at the old positions, and w from the state entry
			// becomes the collider radius.
			p.emitter.Clear();
			Vector3 contractTipPosition = state.particles[i];
			contractTipPosition.z = -0.2f;
			p.body.localPosition = contractTipPosition;
			p.radius = state.particles[i].w;

			if (!p.emitter.isPlaying)
				p.emitter.Play();
		}

		mSporeStateIndex = index;
		mState = STATE_IDLE;
	}

	/// <summary>
	/// Ends a contraction by snapping to the state that value currently selects.
	/// </summary>
	public void Uncontract() {
		WarpToState(Mathf.RoundToInt(value));
	}
	
	/// <summary>
	/// Handles ease to zero and points ease toward their projections on the line over the
	/// contraction time; mTimer restarts so progress and the offset fade start from zero.
	/// </summary>
	public void Contract()
	{
		MakeContractingLine();
		UpdateDestinationToNearestContractingLinePoint();

		int count = mRageSplinePoints.Length;
		
		for (int i = mRageSplinePoints.Length-1; i >=0 ; i--)
		{
			RagePointData rpd = mRageSplinePoints[i];
			Vector3 original = rpd.point.destination;
			// lerp the destination to tip and make the destination of control points zero
			rpd.LerpTo(Vector3.zero, Vector3.zero, original, true, mContractLerpingTime);
		}

		mTimer = 0.0f;
		mState = STATE_CONTRACTING;
	}
	
	Vector3 RandomVector3(float magnitude)
	{
		Vector3 result = Random.insideUnitCircle;
		return result * magnitude;
	}
	
	/// <summary>
	/// Gives one point's offsets new random targets in the xy plane, handles within 0.2 units and
	/// the point within 1, reached over time seconds.
	/// </summary>
	void RandomlyLerpOffset(int offsetPointIndex, float time)
	{
		mRageSplinePointOffsets[offsetPointIndex].LerpTo(RandomVector3(RANDOM_CONTROL_OFFSET_STRENGTH),
		                                                 RandomVector3(RANDOM_CONTROL_OFFSET_STRENGTH),
		                                                 RandomVector3(RANDOM_POINT_OFFSET_STRENGTH),
		                                                 true,
		                                                 time
		                                                 );
	}

	float mContractLerpingTime;

	void MakeContractingLine()
	{
			Vector3 contractTip = states[mSporeStateIndex].contractTip;
			
			// Example: a tip 6 units from the origin gives a 3-second contraction at 2 units per
			// second.
			mContractLerpingTime = contractTip.magnitude / CONTRACT_LERPING_SPEED;
			mContractingLine.HardSet(contractTip);
			mContractingLine.LerpTo(Vector3.zero, mContractLerpingTime);
			
			mContractFadingSpeed = mSporeOpacity / mContractLerpingTime;
	}



	Vector3 mCurrentContractingVelocity;

	/// <summary>
	/// Point 0 heads for the origin; each other point targets its projection on the current line,
	/// clamped to the tip when it lies farther out. Example: with the tip at (4,0,0), (2,3,0) gets
	/// (2,0,0), while (6,1,0) projects past the tip and gets (4,0,0).
	/// </summary>
	void UpdateDestinationToNearestContractingLinePoint()
	{
		int count = mRageSplinePoints.Length;

		Vector3 origin = Vector3.zero;
		float sqrMag = mContractingLine.current.sqrMagnitude;

		mRageSplinePoints[0].point.UpdateDestination(Vector3.zero);

		for (int i = 1; i < count; i++) {
			Vector3 projection = Vector3.Project(mRageSplinePoints[i].Position, mContractingLine.current);

			if ((origin - projection).sqrMagnitude > sqrMag) {
				mRageSplinePoints[i].point.UpdateDestination(mContractingLine.current);
			}
			else {
				mRageSplinePoints[i].point.UpdateDestination(projection);
			}
		}
	}


	/// <summary>
	/// Fills missing references and rebuilds each state's world frame from boundary: xy is the
	/// centre offset from body, zw the full size, plus a 2-unit border. Example: body at (10,5)
	/// with boundary (1,0,4,2) gives (7,2,15,8); frame becomes the union of all states.
	/// </summary>
	void OnValidate()
	{
		if (body == null)
			body = transform;

		if (rageSpline == null)
			rageSpline = GetComponent<RageSpline>();
		
		if (meshFilter == null)
			meshFilter = GetComponent<MeshFilter>();

		float x = body.position.x;
		float y = body.position.y;

		float border = 2.0f;

		float xmin = float.MaxValue;
		float xmax = float.MinValue;

		float ymin = float.MaxValue;
		float ymax = float.MinValue;

		for (int i = states.Length - 1; i >= 0; i--)
		{
			RageSporeState state = states[i];
			float xi = x + state.boundary.x;
			float yi = y + state.boundary.y;
			float dxi = state.boundary.z / 2.0f;
			float dyi = state.boundary.w / 2.0f;

			// This writes into the state object held by the array, so Update and IsInSpore read
			// this frame.
			state.frame = new Vector4(xi - dxi - border, yi - dyi - border, xi + dxi + border, yi + dyi + border);

			xmin = Mathf.Min(xmin, state.frame.x);
			xmax = Mathf.Max(xmax, state.frame.z);

			ymin = Mathf.Min(ymin, state.frame.y);
			ymax = Mathf.Max(ymax, state.frame.w);
		}

		frame = new Vector4(xmin, ymin, xmax, ymax);
	}

	void OnDrawGizmosSelected()
	{
		Color color = Color.green;
		color.a = 0.5f;
		Gizmos.color = color;
		Gizmos.DrawWireCube(new Vector3((frame.x + frame.z) / 2.0f, (frame.y + frame.w) / 2.0f), 
		                    new Vector3(frame.z - frame.x, frame.w - frame.y));
	}

	public void DrawParticleColliders()
	{
		if (particles == null)
			return;

		Color color = Color.yellow;
		color.a = 1.0f;
		Gizmos.color = color;

		for (int i = particles.Length - 1; i >= 0; i--)
		{
			RageSporeParticle particle = particles[i];
		
			if (particle == null)
				continue;
		
			Gizmos.DrawWireSphere(particle.transform.position, particle.radius);
		}
	}

	/// <summary>
	/// Shows the tip while idle, the shrinking line during a contraction in play, and the particle
	/// radii in the editor.
	/// </summary>
	void OnDrawGizmos()
	{
		if (contractTip != null && mState == STATE_IDLE) {
			Gizmos.color = Color.red;
			Gizmos.DrawLine(transform.position, contractTip.position);
		}

		if (Application.isPlaying && mState == STATE_CONTRACTING)
			DrawCurrentContractingLine();

		if (!Application.isPlaying)
			DrawParticleColliders();
	}

	void DrawCurrentContractingLine()
	{
		Gizmos.color = Color.Lerp(Color.red, Color.yellow, 0.5f);
		if (mContractingLine != null) {
			// Points and the line are in the spline's local space, so both ends are transformed
			// before drawing.
			Gizmos.DrawLine(rageSpline.transform.TransformPoint(mRageSplinePoints[0].Position), rageSpline.transform.TransformPoint(mContractingLine.Position));
		}
	}
}
