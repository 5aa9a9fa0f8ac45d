/*
 * Moves a character whose collision shape is a circle of radius at the feet topped by a box up to
 * height. It tests that shape against colliders in collisionMask with raycasts only, in the plane
 * of body.right and body.up or of world X and Y. Move passes the step to vectorFloor when one is
 * set, otherwise to Translate. Translate sweeps the path, then pushes the end point out of side
 * walls on a sideGrid ladder, up out of the floor on a floorGrid row and down from the ceiling on
 * a ceilingGrid row, and finally writes body.position. Each pass records its results in shared
 * fields: collision bits, slip direction, the chosen platform and lastLinecastHit, which every
 * Linecast overwrites. ReloadData must run after radius, skin, height or grid sizes change,
 * because the passes read only the cached halves and sums.
 */
using UnityEngine;

public class CharacterMotor : MonoBehaviour
{
	/// <summary>
	/// Bit flags OR-ed into mLastCollisionFlag; one step can set several, e.g. 9 means left and
	/// bottom.
	/// </summary>
	public const int COLLIDE_LEFT   = 1;
	public const int COLLIDE_RIGHT  = 2;
	public const int COLLIDE_TOP    = 4;
	public const int COLLIDE_BOTTOM = 8;
	
	public bool debug;
	public Transform body;

	//检测站到Layer Attribute的时候比较高
	public float extraSideHeight;
	
	public float radius = 1.0f;//半径
	public float slipRadius = 1.0f; //滑动判定范围
	/// <summary>
	/// Caches filled by ReloadData (and by SetHeight for mSkinAndHalfHeight); mSquaredRadius feeds
	/// BoundHeight, and mSkinAndRadius is the length of the side and floor rays.
	/// </summary>
	protected float mSquaredRadius;
	protected float mSkinAndRadius;
	protected float mSkinAndHalfHeight;
	
	public float height = 1.0f;
	public float sideGrid = 0.5f;//边碰撞网格大小
	public float floorGrid = 0.25f;//地面碰撞网格大小
	public float ceilingGrid = 0.5f;//顶碰撞网格大小
	
	public float skin = 0.1f;//角色碰撞缩进
	protected float mHalfSideGrid;		// 边碰撞网格大小/2
	protected float mHalfFloorGrid;		// 地碰撞网格大小/2
	protected float mHalfCeilingGrid;	// 顶碰撞网格大小/2
	/// <summary>
	/// Half of radius: the height of the sweep ray above the feet, and the band around the centre
	/// line inside which attributed ceilings still push.
	/// </summary>
	protected float mHalfRadius;
	
	public bool continuous = true;//是否启用双指针检测
	
	/// <summary>
	/// Reference point the side, floor and ceiling grids are aligned to; every row and column
	/// position is measured relative to it.
	/// </summary>
	[HideInInspector]
	public Vector3 gridOrigin;
	public Vector3 castOffset;//身体偏移值
	
	public LayerMask collisionMask;
	
	/// <summary>
	/// Result bits of the last Translate or CheckVertical; both clear it before testing.
	/// </summary>
	protected int mLastCollisionFlag;
	
	public bool useRotation;
	public bool useAirTime = true;
	
	/// <summary>
	/// Overwritten by every Linecast, hit or miss, so read it right after the cast whose result is
	/// wanted.
	/// </summary>
	[HideInInspector]
	public RaycastHit lastLinecastHit;
	
	/// <summary>
	/// 0 for none; 1 and 2 are what SlipLeft and SlipRight test. Set by the floor pass.
	/// </summary>
	protected byte mLastSlipDirection;
	
	public int vectorState;
	public Vector3 vectorData;
	/// <summary>
	/// When set, Move and GetPlatformRotation delegate to it instead of acting directly.
	/// </summary>
	public VectorFloor vectorFloor;
	/// <summary>
	/// Collider the last floor pass settled on; it persists between steps so the next step can keep
	/// it.
	/// </summary>
	protected Collider mLastPlatform;
	
	/// <summary>
	/// Time.time deadline, 0.05 s after an upward move; until it passes, the side scan starts
	/// lower.
	/// </summary>
	protected float mAirTime;

    /// <summary>
    /// Fills the caches before any movement reads them.
    /// </summary>
    public void Awake()
    {
        ReloadData();
    }
	
	/// <summary>
	/// 获取下次碰撞结果
	/// </summary>
	public int CollisionFlag
	{
		get
		{
			return mLastCollisionFlag;
		}
	}
	
	/// <summary>
	/// 重置碰撞结果
	/// </summary>
	public void ResetCollisionFlag()
	{
		mLastCollisionFlag = 0;
	}

    /// <summary>
    /// Centre of the foot circle, radius above the pivot along body.up; the setter moves the pivot
    /// so that this point lands on value.
    /// </summary>
    public Vector3 Center
    {
        get
        {
            return body.position + body.up * radius;
        }	
        set
        {
            body.position = value - body.up * radius;
        }
    }
	
	/// <summary>
	/// 增加碰撞结果
	/// </summary>
	public void AddCollisionFlag(int flag)
	{
		mLastCollisionFlag |= flag;
	}
	
	/// <summary>
	/// 顶部碰撞
	/// </summary>
	public bool CollidedTop
	{
		get
		{
			return (mLastCollisionFlag & COLLIDE_TOP) > 0;
		}
	}
	
	/// <summary>
	/// 底部碰撞
	/// </summary>
	public bool CollidedBottom
	{
		get
		{
			return (mLastCollisionFlag & COLLIDE_BOTTOM) > 0;
		}
	}
	
	/// <summary>
	/// 左方向碰撞
	/// </summary>
	public bool CollidedLeft
	{
		get
		{
			return (mLastCollisionFlag & COLLIDE_LEFT) > 0;
		}
	}
	
	/// <summary>
	/// 右方向碰撞
	/// </summary>
	public bool CollidedRight
	{
		get
		{
			return (mLastCollisionFlag & COLLIDE_RIGHT) > 0;
		}
	}
	
	/// <summary>
	/// 下面左边没有东西托住人了
	/// </summary>
	public bool SlipLeft
	{
		get
		{
			return mLastSlipDirection == 1;
		}
	}
	
	/// <summary>
	/// 下面右边没有东西托住人了
	/// </summary>
	public bool SlipRight
	{
		get
		{
			return mLastSlipDirection == 2;
		}
	}
	
	/// <summary>
	/// 最后一次的Floor
	/// </summary>
	public Collider LastPlatform
	{
		get
		{
			return mLastPlatform;
		}
	}
	
	/// <summary>
	/// 当前的Floor
	/// </summary>
	public Collider CurrentPlatform
	{
		// Null unless the last step set the bottom bit, so a platform kept from an earlier step is
		// not reported while airborne.
		get
		{
			if((mLastCollisionFlag & COLLIDE_BOTTOM) <= 0)
			{
				return null;
			}
			
			return mLastPlatform;
		}
	}
	
	/// <summary>
	/// 重置最后的Floor
	/// </summary>
	public void ResetLastPlatform()
	{
		mLastPlatform = null;
	}
	
	/// <summary>
	/// 射线碰撞
	/// </summary>
	public bool Linecast(Vector3 center, Vector3 direction, float length)
	{
        		// Raycasts against collisionMask and stores the hit in lastLinecastHit; in debug
        		// mode it draws a red line to the hit or a green line over the full length.
        		if(Physics.Raycast(center, direction, out lastLinecastHit, length, collisionMask))
        		{
        			if(debug)
        			{
        				Debug.DrawLine(center, center + direction * lastLinecastHit.distance, Color.red);
        			}
        			
        			return true;
        		}
        		else
        		{
        			if(debug)
        			{
        				Debug.DrawLine(center, center + direction * length, Color.green);
        			}
        			
        			return false;
        		}
	}

	/// <summary>
	/// Vertical half chord of the foot circle at horizontal offset x from its centre, i.e. how far
	/// below the centre its lower edge sits; zero at or beyond ±radius. With radius 1 and x 0.6
	/// this gives sqrt(1 − 0.36) = 0.8.
	/// </summary>
	protected float BoundHeight(float x)
	{
		if(x >= radius)
		{
			return 0.0f;
		}
		
		if(x <= -radius)
		{
			return 0.0f;
		}
		
		return Mathf.Sqrt(mSquaredRadius - x * x);
	}
	
	/// <summary>
	/// Use this rather than writing height directly, so that the ceiling ray length
	/// mSkinAndHalfHeight stays in step.
	/// </summary>
	public void SetHeight(float value)
	{
		height = value;
		mSkinAndHalfHeight = skin + height / 2.0f;
	}
	
	/// <summary>
	/// Recomputes every cached value from the public fields.
	/// </summary>
	public void ReloadData()
	{
		mSquaredRadius = radius * radius;
		mHalfRadius = radius / 2.0f;
		
		mSkinAndRadius = skin + radius;
		mSkinAndHalfHeight = skin + height / 2.0f;
		
		mHalfSideGrid = sideGrid / 2.0f;
		mHalfFloorGrid = floorGrid / 2.0f;
		mHalfCeilingGrid = ceilingGrid / 2.0f;
	}
	
	/// <summary>
	/// 判断Layer是否是Attribute
	/// </summary>
	public static bool IsAttributedLayer(int layer)
	{
		// Layer 8 and the two World block layers count as attributed; such colliders win the
		// platform choice and get their own ceiling handling in Translate.
		if(layer == 8)
		{
			return true;
		}
		
		if(layer == World.BLOCK_LAYER)
		{
			return true;
		}
		
		if(layer == World.BLOCK_OBSERVE_LAYER)
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// 移动角色
	/// </summary>
	public virtual void Move(Vector3 direction, float length)
	{
		// A negative length becomes a positive one along the reversed direction, so later passes
		// can assume length ≥ 0.
		if(length < 0.0f)
		{
			direction *= -1.0f;
			length     = -length;
		}
		
		if(vectorFloor != null)
		{
			vectorFloor.Move(this, direction, length);
		}
		else
		{
			Translate(direction, length);
		}
	}
	
	/// <summary>
	/// 平移角色
	/// </summary>
	public void Translate(Vector3 direction, float length)
	{
		// Uses the component's own useRotation setting.
		Translate(direction, length, useRotation);
	}
	
	/// <summary>
	/// 平移角色
	/// </summary>
	public virtual void Translate(Vector3 direction, float length, bool useRotation)
	{
		Vector3 bodyUp, bodyRight;
		Vector3 bodyDown, bodyLeft;
		
		// Chooses the plane axes: the body's axes when rotated, world axes otherwise. Only the
		// unrotated path arms the air timer here.
		if(useRotation)
		{
			bodyUp    =  body.up;
			bodyRight =  body.right;
			bodyDown  = -bodyUp;
			bodyLeft  = -bodyRight;
		}
		else
		{
			bodyUp    = Vector3.up;
			bodyRight = Vector3.right;
			bodyDown  = Vector3.down;
			bodyLeft  = Vector3.left;
			
			if(direction.y > 0.0f && length > 0.0f)
			{
				mAirTime = Time.time + 0.05f;
			}
		}
		
		mLastCollisionFlag = 0;
		
		Vector3 fromCenter = body.position;
		Vector3 toCenter   = fromCenter;
		
		//检测从中线移动的向量
		if(continuous && length > 0.0f)
		{
			// The sweep ray starts skin behind the point so a surface already touching it is still
			// hit; a hit shortens the step to where the ray met it. With skin 0.1 and a wall 1.0
			// ahead, the ray hits at 1.1 and length becomes 1.0.
			Vector3 point = toCenter + bodyUp * mHalfRadius;
			
			if(Linecast(point - direction * skin, direction, length + skin))
			{
				length = lastLinecastHit.distance - skin;
			}
		}
		
		//中线终点
		Vector3 distance = toCenter + direction * length;
		
		// normal is the end point relative to gridOrigin; lastY is the height of the feet in grid
		// space.
		Vector3 normal   = distance - gridOrigin;
		
        		float lastY = useRotation ? Vector3.Dot(normal, bodyUp) : normal.y;
        		float floorY = lastY + radius;
		float ceilingY = floorY;
		
		//计算天花板检测的最低端
		if(useAirTime && Time.time <= mAirTime)
		{
			// Right after an upward move, the side rows start a radius below the feet instead of
			// at the circle centre, so walls beside the lower body are tested too.
			ceilingY = lastY - radius;
		}
		
		float headY = lastY + height;
		
		// Snaps the first row up to a sideGrid cell centre in grid space, shifts it by
		// castOffset.y and caps it at the head. With sideGrid 0.5 and a start of 1.3: ceil(2.6) =
		// 3, 1.5 + 0.25 = 1.75.
		ceilingY = Mathf.Ceil(ceilingY / sideGrid) * sideGrid + mHalfSideGrid + castOffset.y;
		
		if(ceilingY > headY)
		{
			ceilingY = headY;
		}
		
		//如果启用extraSideHeight，检测最上面区域的左右碰撞，可以计算斜面
		if(extraSideHeight > 0.0f)
		{
			// Extra side probe extraSideHeight above the end point in world Y. It runs unless the
			// step drops by more than that, and its hits adjust distance the same way the grid
			// rows below do.
			float extraHeight = distance.y + extraSideHeight;
			
			if(extraHeight >= fromCenter.y)
			{
				Vector3 extraOrigin = distance;
					
				extraOrigin.y = extraHeight;
				
				if(Linecast(extraOrigin + bodyRight * skin, bodyLeft, mSkinAndRadius))
				{
					mLastCollisionFlag |= COLLIDE_LEFT;
					
					if(extraHeight < floorY)
					{
						if(useRotation)
						{
							distance += bodyLeft * (lastLinecastHit.distance - mSkinAndRadius);
						}
						else
						{
							distance.x = fromCenter.x;
						}
					}
					else
					{
						distance += bodyLeft * (lastLinecastHit.distance - mSkinAndRadius);
					}
				}
				
				if(Linecast(extraOrigin + bodyLeft * skin, bodyRight, mSkinAndRadius))
				{
					mLastCollisionFlag |= COLLIDE_RIGHT;
					
					if(extraHeight < floorY)
					{
						if(useRotation)
						{
							distance += bodyRight * (lastLinecastHit.distance - mSkinAndRadius);
						}
						else
						{
							distance.x = fromCenter.x;
						}
					}
					else
					{
						distance += bodyRight * (lastLinecastHit.distance - mSkinAndRadius);
					}
				}
			}
		}
		
		//遍历地面网格
		for(float i=ceilingY;i<=headY;i+=sideGrid)
		{
			// gridY is this row's height above the feet.
			float gridY = i - lastY;
			Vector3 gridPoint = distance;
			
            			if(useRotation)
            			{
                				gridPoint += gridY * bodyUp;
            			}
        			else
        			{
        				gridPoint.y += gridY;
        			}

            			// The ray starts skin inside the body toward the right and reaches radius
            			// past the centre line, so a hit closer than skin + radius is a left wall
            			// inside the circle.
            			if(Linecast(gridPoint + bodyRight * skin, bodyLeft, mSkinAndRadius))
            			{
            				mLastCollisionFlag |= COLLIDE_LEFT;
            				
            				// Rows below floorY restore the start X in world mode instead of
            				// pushing out; higher rows push out by the overlap. With radius 0.5,
            				// skin 0.1 and a hit at 0.4: 0.4 − 0.6 = −0.2 along left, which is 0.2
            				// to the right.
            				if(i < floorY)
            				{
            					if(useRotation)
            					{
            						distance += bodyLeft * (lastLinecastHit.distance - mSkinAndRadius);
            					}
            					else
            					{
            						distance.x = fromCenter.x;
            					}
            				}
            				else
            				{
            					distance += bodyLeft * (lastLinecastHit.distance - mSkinAndRadius);
            				}
            			}
            			
            			if(Linecast(gridPoint + bodyLeft * skin, bodyRight, mSkinAndRadius))
            			{
            				mLastCollisionFlag |= COLLIDE_RIGHT;
            				
            				if(i < floorY)
            				{
            					if(useRotation)
            					{
            						distance += bodyRight * (lastLinecastHit.distance - mSkinAndRadius);
            					}
            					else
            					{
            						distance.x = fromCenter.x;
            					}
            				}
            				else
            				{
            					distance += bodyRight * (lastLinecastHit.distance - mSkinAndRadius);
            				}
            			}
			
			//如果既左边也右边有碰撞，则说明是平衡桥.
			if((mLastCollisionFlag & COLLIDE_LEFT) > 0 && (mLastCollisionFlag & COLLIDE_RIGHT) > 0)
			{
				
				// Walls on both sides drop the whole step, vertical part included, and stop the
				// row scan.
				distance = fromCenter;
				break;
				} // if((mLastCollisionFlag & COLLIDE_LEFT) > 0 && (mLastCollisionFlag & COLLIDE_RIGHT) > 0)
					    
			} // for(float i=ceilingY;i<=headY;i+=sideGrid)
		
        		// toCenter keeps the start height but takes the side-resolved horizontal position;
        		// it is a fallback for the squeeze step.
        		if(useRotation)
        		{
        			toCenter += Vector3.Dot(distance - toCenter, bodyRight) * bodyRight;
        		}
        		else
        		{
        			toCenter.x = distance.x;
        		}
        		
        		normal = distance - gridOrigin;
        		
        		// newY holds the horizontal coordinate in grid space, despite its name.
        		float newY = useRotation ? Vector3.Dot(normal, bodyRight) : normal.x;
			float minFloor = 0.0f;
			
			// Floor rays start skin above the foot circle centre.
			Vector3 origin = distance + mSkinAndRadius * bodyUp;
			
			bool collideSame = false;
			Collider floor1 = null;
			Collider floor = null;
			
			bool getAttribute = false;
			
			Collider attribute1 = null;
			
			// The previous platform, compared with each hit so that it can be kept if it is
			// touched again.
			Collider lastPlatform = mLastPlatform;
			
			//检测中线的地板碰撞
			if(Linecast(origin, bodyDown, mSkinAndRadius + radius))
			{
				// The centre ray spans skin + 2·radius. minY is the gap from the circle centre to
				// the floor, and any gap under radius lifts the body by the shortfall.
				float minY = lastLinecastHit.distance - skin;
				
				minFloor = Mathf.Min(minFloor, minY - radius);
				
				mLastPlatform = lastLinecastHit.collider;
				floor1 = mLastPlatform;
				
				if(floor1 == lastPlatform)
				{
					collideSame = true;
				}
				
				// Only the first attributed collider found in this step is kept.
				if(!getAttribute && IsAttributedLayer(floor1.gameObject.layer))
				{
					attribute1 = floor1;
					getAttribute = true;
				}
			}
			
			//从地面网格上取X轴的最左跟最右的坐标值
			float minX = newY - radius;
			float maxX = newY + radius + mHalfFloorGrid;
			
			// Columns sit at floorGrid cell centres covering the circle's width. With floorGrid
			// 0.25, newY 3.1 and radius 1: minX = floor(2.1/0.25)·0.25 + 0.125 = 2.125, so the
			// first x is −0.975.
			minX = Mathf.Floor(minX / floorGrid) * floorGrid + mHalfFloorGrid;
			
			bool fromLeft  = false;
			bool fromRight = false;
			
			//遍历网格
			for(float i=minX;i<maxX;i+=floorGrid)
			{
				float x = i - newY;
				
				// Skips a column whose right edge lies wholly left of the circle.
				if(x + mHalfFloorGrid <= -radius)
				{
					continue;
				}
				
		        			if(Linecast(origin + x * bodyRight, bodyDown, mSkinAndRadius))
		        			{
		        				// y is the gap from the circle centre down to the floor under this
		        				// column.
		        				float y = lastLinecastHit.distance - skin;
		        				
		        				float minGridX = x - mHalfFloorGrid;
		        				float maxGridX = x + mHalfFloorGrid;
		        				
		        				// Depth of the circle's lower edge at each side of the cell; a
		        				// floor above either edge overlaps the body.
		        				float minHeight = BoundHeight (minGridX);
		        				float maxHeight = BoundHeight (maxGridX);
		        				
		        				mLastPlatform = lastLinecastHit.collider;
		        				floor = mLastPlatform;
							
							if(floor == lastPlatform)
							{
								collideSame = true;
							}
							
							if(!getAttribute && IsAttributedLayer(floor.gameObject.layer))
							{
								attribute1 = floor;
								getAttribute = true;
							}
		        				
		        				//下面检测左右梯形碰撞偏移的距离
		        				if(y < minHeight || y < maxHeight)
		        				{
		        					// Each overlapping cell edge outside ±slipRadius marks its
		        					// side; an overlapping edge inside that band marks both, which
		        					// counts as no slip below. The most negative offset becomes
		        					// the lift. With radius 1 and an edge at 0.5 the bound is
		        					// 0.866; y 0.7 gives −0.166, a 0.166 lift.
		        					if(y < minHeight)
		        					{
		        						float minOffset = y - minHeight;
		        						
		        						if(minGridX < -slipRadius)
		        						{
		        							fromLeft = true;
		        						}
		        						else if(minGridX > slipRadius)
		        						{
		        							fromRight = true;
		        						}
		        						else if(minOffset < 0.0f)
		        						{
		        							fromLeft = true;
		        							fromRight = true;
		        						}
		        						
		        						if(debug)
		        						{
		        							DebugDrawPoint(origin + minGridX * bodyRight + (y + skin) * bodyDown, 0.2f, Color.red);
		        						}
		        						
		        						minFloor = Mathf.Min(minFloor, minOffset);
		        					}
		        					
		        					if(y < maxHeight)
		        					{
		        						float maxOffset = y - maxHeight;
		        						
		        						if(maxGridX < -slipRadius)
		        						{
		        							fromLeft = true;
		        						}
		        						else if(maxGridX > slipRadius)
		        						{
		        							fromRight = true;
		        						}
		        						else if(maxOffset < 0.0f)
		        						{
		        							fromLeft = true;
		        							fromRight = true;
		        						}
		        						
		        						if(debug)
		        						{
		        							DebugDrawPoint(origin + maxGridX * bodyRight + (y + skin) * bodyDown, 0.2f, Color.red);
		        						}
		        						
		        						minFloor = Mathf.Min(minFloor, maxOffset);
		        					}
		        				}
		        			}
			}
        		// A slip direction results only when exactly one side is marked; both or neither
        		// give 0.
        		if(fromLeft && fromRight)
        		{
        			mLastSlipDirection = 0;
        		}
        		else if(fromLeft)
        		{
        			mLastSlipDirection = 1;
        		}
        		else if(fromRight)
        		{
        			mLastSlipDirection = 2;
        		}
        		else
        		{
        			mLastSlipDirection = 0;
        		}

		
		//轨迹置为处理过的结果
		if(minFloor < 0.0f)
		{
			// minFloor is negative, so moving along bodyDown by it lifts the body.
			distance += bodyDown * minFloor;
			mLastCollisionFlag |= COLLIDE_BOTTOM;
		}
		
		//天花板检测，跟地面网格检测的方式差不多
		Vector3 lowerDistance = distance;
		// lowerDistance keeps the floor-resolved spot as a fallback for the squeeze step.
		normal = distance - gridOrigin;
		
		newY = useRotation ? Vector3.Dot(normal, bodyRight) : normal.x;
		
		minX = newY - radius;
		maxX = newY + radius + mHalfCeilingGrid;
		
		minX = Mathf.Floor(minX / ceilingGrid) * ceilingGrid + mHalfCeilingGrid;
		
		minFloor = 0.0f;
		
		// Ceiling rays start skin below mid-height and end exactly at the head, so y = hit − (skin
		// + height/2) is negative by how far the ceiling sits below the head.
		origin = distance + (height / 2.0f - skin) * bodyUp;
		bool used = false;
		Collider ceiling = null;
		
		for(float i=minX;i<maxX;i+=ceilingGrid)
		{
			float x = i - newY;

			if(x + mHalfCeilingGrid <= -radius)
			{
				continue;
			}
			
			if(Linecast(origin + x * bodyRight, bodyUp, mSkinAndHalfHeight))
			{
				float y = lastLinecastHit.distance - mSkinAndHalfHeight;
				
				ceiling = lastLinecastHit.collider;
				
				// An attributed ceiling sets used; its hits farther than half a radius from the
				// centre line do not push down.
				if(IsAttributedLayer(ceiling.gameObject.layer))
				{
					used = true;
					
					if(Mathf.Abs(x) >= mHalfRadius)
					{
						continue;
					}
				}
				
				minFloor = Mathf.Min(minFloor, y);
			}
		}
		
		//碰撞处理
		if(minFloor < 0.0f)
		{
			distance += bodyUp * minFloor;
			mLastCollisionFlag |= COLLIDE_TOP;
			
			// If the push left the body below its start and no floor was found, a ray down from
			// the start height looks for a floor passed through, and if it finds one it sets
			// bottom and feeds the platform choice.
			if(distance.y < fromCenter.y && (mLastCollisionFlag & COLLIDE_BOTTOM) == 0)
			{
				if(Linecast(new Vector3(distance.x, fromCenter.y + skin, 0.0f), bodyDown, fromCenter.y - distance.y))
				{
					mLastCollisionFlag |= COLLIDE_BOTTOM;
					mLastPlatform = lastLinecastHit.collider;
					floor = mLastPlatform;
						
					if(floor == lastPlatform)
					{
						collideSame = true;
					}
					
					//判断上面属性层，可以免去地面的左右判断
					if(!getAttribute && IsAttributedLayer(floor.gameObject.layer))
					{
						attribute1 = floor;
						getAttribute = true;
					}
				}
			}
		}
		
		// Platform priority: an attributed collider, else the previous platform if any ray touched
		// it again, else the last collider hit.
		if(getAttribute)
		{
			mLastPlatform = attribute1;
		}
		else if(collideSame && lastPlatform != null)
		{
			mLastPlatform = lastPlatform;
		}

		//v:用于存储没有挤压其他物体的情况
		Vector3 middle = distance;
		
		//碰撞挤压处理
		if((mLastCollisionFlag & COLLIDE_TOP) > 0 && (mLastCollisionFlag & COLLIDE_BOTTOM) > 0)
		{
			// Pinned top and bottom: an attributed floor and ceiling, or neither, fall back to
			// toCenter; only an attributed floor keeps the current result; only an attributed
			// ceiling returns to the position before the ceiling push.
			if(getAttribute && used)
			{
				distance = toCenter;
			}
			else if(getAttribute)
			{
				distance = middle;
			}
			else if(used)
			{
				distance = lowerDistance;
			}
			else
			{
				distance = toCenter;
			}
		}
		
		//最终检测NaN
		if(!float.IsNaN(distance.x) && !float.IsNaN(distance.y))
		{
			// body.position is written only when X and Y are numbers; the flags still describe the
			// step.
			body.position = distance;
		}
	}

	/// <summary>
	/// Draws a small cross in world axes for debug output.
	/// </summary>
	void DebugDrawPoint(Vector3 point, float radius, Color color)
	{
		Debug.DrawLine(point - Vector3.up * radius, point + Vector3.up * radius, color);
		Debug.DrawLine(point - Vector3.right * radius, point + Vector3.right * radius, color);
	}
	
	/// <summary>
	/// 垂直检测角色
	/// </summary>
	public virtual void CheckVertical(Vector3 direction, float length)
	{
		// Runs the sweep, floor and ceiling passes of Translate without the side rows. It sweeps
		// from half a radius above the feet and from half a radius below the head, arms the air
		// timer in either axis mode, and updates collision bits, slip direction and platform from
		// the adjusted end point.
		if(length < 0.0f)
		{
			direction *= -1.0f;
			length     = -length;
		}
		
		if(direction.y > 0.0f && length > 0.0f)
		{
			mAirTime = Time.time + 0.05f;
		}
		
		Vector3 bodyUp, bodyRight;
		Vector3 bodyDown, bodyLeft;
		
		if(useRotation)
		{
			bodyUp    =  body.up;
			bodyRight =  body.right;
			bodyDown  = -bodyUp;
			bodyLeft  = -bodyRight;
		}
		else
		{
			bodyUp    = Vector3.up;
			bodyRight = Vector3.right;
			bodyDown  = Vector3.down;
			bodyLeft  = Vector3.left;
		}
        		Vector3 fromCenter = body.position;
		
		if(continuous && length > 0.0f)
		{
			Vector3 point = fromCenter + mHalfRadius * bodyUp;
			
			if(Linecast(point - direction * skin, direction, length + skin))
			{
				length = lastLinecastHit.distance - skin;
			}
			
			// The second sweep near the head starts from the length the first sweep may already
			// have shortened.
			point = fromCenter +(height - mHalfRadius) * bodyUp;
			if(Linecast(point - direction * skin, direction, length + skin))
			{
				length = lastLinecastHit.distance - skin;
			}
		}
		
		Vector3 distance = fromCenter + direction * length;
		
		Vector3 newPosition = distance - gridOrigin;
        		float lastY = useRotation ? Vector3.Dot(newPosition, bodyUp) : newPosition.y;
		float floorY = lastY;
		
		if(Time.time <= mAirTime)
		{
			floorY -= radius;
		}
		else
		{
			floorY += radius;
		}
		
		float headY = lastY + height;
		
		floorY = Mathf.Ceil(floorY / sideGrid) * sideGrid + mHalfSideGrid;
		
		mLastCollisionFlag = 0;
		
		
		if(floorY > headY)
		{
			floorY = headY;
		}
		
		fromCenter = distance;
		
		newPosition = distance - gridOrigin;
        		float newY = useRotation ? Vector3.Dot(newPosition, bodyRight) : newPosition.x;
		float minFloor = 0.0f;
		
		Vector3 origin = distance + mSkinAndRadius * bodyUp;
		
		bool collideSame = false;
		Collider floorCollider1 = null;
		Collider ceilingCollider = null;
		Collider floorCollider = null;
		
		bool getAttribute = false;
		Collider attributeCollider = null;
		
		Collider lastPlatform = mLastPlatform;
		
		//Same原理同上，不再重复解析
        		if(Linecast(origin, bodyDown, mSkinAndRadius + radius))
        		{
	        			float minY = lastLinecastHit.distance - skin;
	        			
	        			minFloor = Mathf.Min(minFloor, minY - radius);
	        			
	        			mLastPlatform = lastLinecastHit.collider;
	        			floorCollider1 = mLastPlatform;
	        			
	        			if(floorCollider1 == lastPlatform)
	        			{
	        				collideSame = true;
	        			}
	        			
	        			if(!getAttribute && IsAttributedLayer(floorCollider1.gameObject.layer))
	        			{
	        				attributeCollider = floorCollider1;
	        				getAttribute = true;
	        			}
        		}

        		float minX = newY - radius;
        		float maxX = newY + radius + mHalfFloorGrid;
        		
        		minX = Mathf.Floor(minX / floorGrid) * floorGrid + mHalfFloorGrid;
        		
        		bool fromLeft  = false;
        		bool fromRight = false;
        		
        		for(float i=minX;i<maxX;i+=floorGrid)
        		{
	        			float x = i - newY;
	        			
	        			if(x + mHalfFloorGrid <= -radius)
	        			{
	        				continue;
	        			}

			if(Linecast(origin + x * bodyRight, bodyDown, mSkinAndRadius))
			{
				float minY = lastLinecastHit.distance - skin;
				
				float minGridX = x - mHalfFloorGrid;
				float maxGridX = x + mHalfFloorGrid;
				
				float minHeight = BoundHeight(minGridX);
				float maxHeight = BoundHeight(maxGridX);
				
				mLastPlatform = lastLinecastHit.collider;
				floorCollider = mLastPlatform;
					
				if(floorCollider == lastPlatform)
				{
					collideSame = true;
				}
				
				if(!getAttribute && IsAttributedLayer(floorCollider.gameObject.layer))
				{
					attributeCollider = floorCollider;
					getAttribute = true;
				}
				
				if(minY < minHeight || minY < maxHeight)
				{
					if(minY < minHeight)
					{
						// Unlike Translate, an overlapping edge inside ±slipRadius marks neither
						// side here.
						if(minGridX < -slipRadius)
						{
							fromLeft = true;
						}
						else if(minGridX > slipRadius)
						{
							fromRight = true;
						}

						minFloor = Mathf.Min(minFloor, minY- minHeight);
					}
					
					if(minY < maxHeight)
					{
						if(maxGridX < -slipRadius)
						{
							fromLeft = true;
						}
						else if(maxGridX > slipRadius)
						{
							fromRight = true;
						}
						
						minFloor = Mathf.Min(minFloor, minY - maxHeight);
					}
				}
			}
        		}
        		
        		if(fromLeft && fromRight)
        		{
        			mLastSlipDirection = 0;
        		}
        		else if(fromLeft)
        		{
        			mLastSlipDirection = 1;
        		}
        		else if(fromRight)
        		{
        			mLastSlipDirection = 2;
        		}
        		else
        		{
        			mLastSlipDirection = 0;
        		}
		
		if(minFloor < 0.0f)
		{
			distance += bodyDown * minFloor;
			mLastCollisionFlag |= COLLIDE_BOTTOM;
		}
		
		//最终我们拿到新座标作为连续端点
		Vector3 lowerDistance = distance;
		
		// The platform is chosen before the ceiling pass, with the same priority as in Translate.
		if(getAttribute)
		{
			mLastPlatform = attributeCollider;
		}
		else if(collideSame && lastPlatform != null)
		{
			mLastPlatform = lastPlatform;
		}
		
        		newPosition = distance - gridOrigin;
        		
        		newY = useRotation ? Vector3.Dot(newPosition, bodyRight) : newPosition.x;
        		
        		minX = newY - radius;
        		maxX = newY + radius + mHalfCeilingGrid;
			
			minX = Mathf.Floor(minX / ceilingGrid) * ceilingGrid + mHalfCeilingGrid;
			
			minFloor = 0.0f;
			
			origin = distance + (height / 2.0f - skin) * bodyUp;
			
			for(float i=minX;i<maxX;i+=ceilingGrid)
			{
				float x = i - newY;
				
				if(x + mHalfCeilingGrid <= -radius)
				{
					continue;
				}
				
				if(Linecast(origin + x * bodyRight, bodyUp, mSkinAndHalfHeight))
				{
					float y = lastLinecastHit.distance - mSkinAndHalfHeight;
					
					ceilingCollider = lastLinecastHit.collider;
					
					if(!getAttribute && IsAttributedLayer(ceilingCollider.gameObject.layer))
					{
						getAttribute = true;
					}
					
					// Ceiling hits push down whatever their layer.
					minFloor = Mathf.Min(minFloor, y);
				}
			}
			
			if(minFloor < 0.0f)
			{
				distance += bodyUp * minFloor;
				mLastCollisionFlag |= COLLIDE_TOP;
			}
	}
	
	/// <summary>
	/// 获取平台旋转量
	/// </summary>
	public Quaternion GetPlatformRotation()
	{
		// Identity when no vectorFloor is set.
		if(vectorFloor != null)
		{
			return vectorFloor.GetFloorRotation(this);
		}
		else
		{
			return Quaternion.identity;
		}
	}

	/// <summary>
	/// Gizmos OnDrawGizmos()
	/// </summary>
	public void OnDrawGizmos()
	{
		// Draws the foot circle, the box sides and top up to height, and two ticks at ±slipRadius,
		// all in the transform's own axes.
		Vector3 pos = transform.position;
		Vector3 up = transform.up;
		Vector3 right = transform.right;
		
		Gizmos.DrawWireSphere(pos + up * radius, radius);
		
		Gizmos.DrawLine(pos + up * radius + right * radius, pos + up * height + right * radius);
		Gizmos.DrawLine(pos + up * height + right * radius, pos + up * height - right * radius);
		Gizmos.DrawLine(pos + up * height - right * radius, pos + up * radius - right * radius);
		
		Gizmos.DrawLine(pos + up * 0.1f + right * slipRadius, pos - up * 0.1f + right * slipRadius);
		Gizmos.DrawLine(pos + up * 0.1f - right * slipRadius, pos - up * 0.1f - right * slipRadius);
	}
}
