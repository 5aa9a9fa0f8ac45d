/*
 * Builds a filled mesh from a RageSpline outline. GenerateFillVerts samples the spline into an
 * inner ring of fill-coloured vertices and an outer ring pushed half a unit along the normals,
 * with the same colour at zero alpha. GenerateTriangles then ear-clips the inner ring through
 * Triangulate, Area2 and Snip, and adds a strip of triangles between the rings for soft edges.
 * That strip goes in the second submesh in perspective mode and is appended to the fill triangles
 * otherwise. Arrays are kept between calls and reallocated only when their required size changes.
 */
using UnityEngine;


public class FastSpline : MonoBehaviour {

	private Vector3[] mVertexPoints;
	private Vector2[] mVertexUvs;
	private Vector2[] mVertexUvs2;
	private Color[] mVertexColors;

	private int mVertexCount = -1;
	private int mSplitsCount = -1;
	private RageSpline.RageVertex[] mSplits;

	private int[] mTriangles;
	private int[] mAATriangles;

	private int mTrianglesCapacity = -1;
	private int mAATriangleCapacity = -1;
	private int mCurrentIdx = -1;
	
	private int mVsCapacity = -1;
	private int mTriangleVertexCount;
	private int[] mVs;

	public RageSpline rageSpline;
	public MeshFilter meshFilter;

	private static Color mClearColor = new Color(1, 1, 1, 0);

	public void GenerateMesh()
	{
		GenerateFillVerts();

		Mesh mesh = meshFilter.sharedMesh;

		if (mesh == null)
		{
			mesh = new Mesh();
		}

		mesh.Clear();

		// Vertices are assigned after Clear and before the triangles because Unity checks triangle
		// indices against the current vertex count.
		mesh.vertices = mVertexPoints;

		GenerateTriangles(mesh);

		mesh.uv = mVertexUvs;
		mesh.uv2 = mVertexUvs2;
		mesh.colors = mVertexColors;

		meshFilter.sharedMesh = mesh;
		
	}

	public void GetSplits(int vertCount, float start, float end)
	{
		mSplitsCount = vertCount + 1;
		
		if (mSplits == null || mSplits.Length < mSplitsCount)
		{
			mSplits = new RageSpline.RageVertex[mSplitsCount];
		}
		
		float t2 = rageSpline.GetLastSplinePosition();
		// The step is (end - start) / vertCount; from GenerateFillVerts with n vertices it is (1 -
		// 1/n) / (n - 1) = 1/n, so n = 4 samples 0, 0.25, 0.5 and 0.75.
		float t = 1f / vertCount * (end - start);
		bool flag = !rageSpline.SplineIsOpenEnded();
		
		for (int i = 0; i < mSplitsCount; i++)
		{
			float f = Mathf.Clamp01(i * t + start);
			
			// On a closed spline position 1 is the same point as 0, so it is folded onto 0.
			if (flag && Mathfx.Approximately(f, 1f))
			{
				f = 0f;
			}
			
			mSplits[i].splineSegmentPosition = rageSpline.spline.GetSegmentPosition(f);
			mSplits[i].position = rageSpline.spline.GetPoint(f * t2);
			mSplits[i].curveStart = rageSpline.spline.points[rageSpline.spline.GetFloorIndex(f)];
			mSplits[i].curveEnd = rageSpline.spline.points[rageSpline.spline.GetCeilIndex(f)];
			mSplits[i].splinePosition = f;
			mSplits[i].color = new Color(1f, 1f, 1f, 1f);
		}
	}
	
	public void GenerateFillVerts()
	{
		int vertexCount = rageSpline.GetVertexCount();

		GetSplits(vertexCount - 1, 0, 1f - (1f / vertexCount));
		
		Color fillColor = rageSpline.GetFillColor1();
		// mClearColor keeps the fill's RGB and zeroes its alpha, so the outer ring fades to
		// transparent.
		Color clearColor = fillColor * mClearColor;
		
		int total = mSplitsCount * 2;

		if (mVertexCount != total)
		{
			mVertexCount = total;
			mVertexPoints = new Vector3[mVertexCount];
			mVertexColors = new Color[mVertexCount];
			mVertexUvs = new Vector2[mVertexCount];
			mVertexUvs2 = new Vector2[mVertexCount];
		}
		
		for (int i = 0; i < mSplitsCount; i ++)
		{
			Vector3 normal = rageSpline.GetNormal(mSplits[i].splinePosition);
			Vector3 localNormal = rageSpline.ScaleToLocal(normal);

			mVertexPoints[i] = mSplits[i].position;
			mVertexPoints[i + mSplitsCount] = mSplits[i].position + localNormal * 0.5f;

			if (rageSpline.PerspectiveMode)
			{
				mVertexPoints[i + mSplitsCount] += RageSpline.FillAaOffset;
			}

			mVertexColors[i] = fillColor;
			mVertexColors[i + mSplitsCount] = clearColor;
			
			mVertexUvs[i] = rageSpline.GetFillUV(mVertexPoints[i]);
			mVertexUvs[i + mSplitsCount] = rageSpline.GetFillUV(mVertexPoints[i + mSplitsCount]);
		}
	}
	
	public int GetFillTriangleCount()
	{
		// For n inner vertices, ear clipping gives n - 2 triangles and the ring strip gives 2n; n
		// = 4 gives 2 + 8 = 10 triangles, or 30 indices.
		return (mVertexCount / 2 - 2) + mVertexCount;
	}

	public void GenerateTriangles(Mesh mesh)
	{
		mTriangleVertexCount = ((mVertexCount / 2));
		
		int trianglesLength = GetFillTriangleCount() * 3;

		if (mTrianglesCapacity != trianglesLength)
		{
			mTrianglesCapacity = trianglesLength;
			mTriangles = new int[mTrianglesCapacity];
		}
		
		int idx = 0;
		
		mCurrentIdx = 0;

		Triangulate();

		int aaLength = mTriangleVertexCount * 6;

		if (mAATriangleCapacity != aaLength)
		{
			mAATriangleCapacity = aaLength;
			mAATriangles = new int[mAATriangleCapacity];
		}

		int tmpIdx = 0;
		idx = mTriangleVertexCount - 1;

		if (rageSpline.PerspectiveMode)
		{
			//	Set up the faux antialiasing geometry

			for (int i = 0; i <= idx; ++i)
			{
				// idx is n - 1, so step i indexes i, i + n - 1, i + n and i + 1; with n = 4 and i
				// = 1 that is 1, 4, 5 then 1, 5, 2.
				mAATriangles[tmpIdx++] = i;
				mAATriangles[tmpIdx++] = i + idx;
				mAATriangles[tmpIdx++] = i + idx + 1;

				mAATriangles[tmpIdx++] = i;
				mAATriangles[tmpIdx++] = i + idx + 1;
				mAATriangles[tmpIdx++] = i + 1;
			}
		}
		else
		{
			//	Set up the faux antialiasing geometry

			for (int i = 0; i <= idx; ++i)
			{
				// These are the same indices as the perspective branch, written after the
				// ear-clipped triangles at mCurrentIdx.
				mTriangles[mCurrentIdx++] = i;
				mTriangles[mCurrentIdx++] = i + idx;
				mTriangles[mCurrentIdx++] = i + idx + 1;
				
				mTriangles[mCurrentIdx++] = i;
				mTriangles[mCurrentIdx++] = i + idx + 1;
				mTriangles[mCurrentIdx++] = i + 1;
			}
		}

		idx = 0;

		mesh.triangles = mTriangles;

		mesh.subMeshCount = 2;
		mesh.SetTriangles(mTriangles, 0);
		mesh.SetTriangles(mAATriangles, 1);
	}

	public void Triangulate()
	{
		int n = mTriangleVertexCount;
		
		if (n < 3)
		{
			return;
		}
		
		if (mVsCapacity < n)
		{
			mVsCapacity = n;
			mVs = new int[mVsCapacity];
		}
		
		// A positive Area2 means the inner ring runs counter-clockwise in x/y; otherwise the index
		// list is reversed, so clipping always walks the same orientation.
		if (Area2() > 0)
		{
			for (int v = 0; v < n; v ++)
				mVs[v] = v;
		}
		else
		{
			for (int v = 0; v < n; v ++)
				mVs[v] = (n - 1) - v; 
		}

		int nv = n;
		// count allows 2 * nv attempts without finding an ear before giving up, which stops the
		// loop on self-intersecting or degenerate outlines.
		int count = 2 * nv;
		
		
		int triIdx = 0;
		
		for (int v = nv - 1; nv > 2; ) 
		{
			
			if ((count--) <= 0) 
			{
				return;
			}
			
			int u = v;
			if (nv <= u)
			{
				u = 0;
			}
			
			v = u + 1;
			
			if (nv <= v) 
			{
				v = 0;
			}
			
			int w = v + 1;
			
			if (nv <= w)
			{
				w = 0;
			}

			if (Snip(u, v, w, nv))
			{
				int i = mVs[u];
				int s = mVs[v];
				int t = mVs[w];
				
				mTriangles[mCurrentIdx++] = (i);
				mTriangles[mCurrentIdx++] = (s);
				mTriangles[mCurrentIdx++] = (t);
				
				triIdx ++;

				// Removes the ear tip v by shifting the later entries down one slot.
				for (int m = v, x = v + 1; x < nv; m ++, x ++)
				{
					mVs[m] = mVs[x];
				}

				nv --;

				count = 2 * nv;
			}
		}
		
		
		// Reversing the whole index range flips each triple's winding and the triangle order:
		// (0,1,2),(0,2,3) becomes (3,2,0),(2,1,0).
		for (int u = 0, nidx = mCurrentIdx - 1; u < nidx; u ++, nidx --)
		{
			int r = mTriangles[u];
			mTriangles[u] = mTriangles[nidx];
			mTriangles[nidx] = r;
		}
		
	}
	
	public float Area2()
	{
		int n = mTriangleVertexCount;
		
		float a = 0f;
		
		// Shoelace sum over the inner ring only, using x and y; the result is twice the signed
		// area.
		for (int p = n - 1, q = 0; q < n; p = q ++)
		{
			Vector3 pval = mVertexPoints[p];
			Vector3 qval = mVertexPoints[q];
			a += pval.x * qval.y - qval.x * pval.y;
		}
		
		return a;
	}

	//this is what checks each triangle to see if it's "in the clear" to be added
	public bool Snip(int u, int v, int w, int n)
	{
		int i = 0;
		
		Vector3 uval = mVertexPoints[mVs[u]];
		Vector3 vval = mVertexPoints[mVs[v]];
		Vector3 wval = mVertexPoints[mVs[w]];
		
		float twx = wval.x - vval.x;
		float twy = wval.y - vval.y;

		float uvx = vval.x - uval.x;
		float uvy = vval.y - uval.y;

		float uwx = uval.x - wval.x;
		float uwy = uval.y - wval.y;
		
		// The corner at v must have a cross product of at least float.Epsilon, which rejects
		// reflex and collinear corners.
		if (float.Epsilon > (uvy * uwx - uvx * uwy))
			return false;
		
		float vux;
		float vuy;
		
		float ux;
		float uy;
		
		float vx;
		float vy;
		
		float wx;
		float wy;

		Vector3 pval;

		for (i = 0; i < n; i ++)
		{
			if (i == u || i == v || i == w)
				continue;

			pval = mVertexPoints[mVs[i]];

			vux = pval.x - vval.x;
			vuy = pval.y - vval.y;
			
			if (twx * vuy - twy * vux < 0f)
				continue;

			ux = pval.x - uval.x;
			uy = pval.y - uval.y;
			
			if (uvx * uy - uvy * ux < 0f)
				continue;

			vx = pval.x - wval.x;
			vy = pval.y - wval.y;

			if (uwx * vy - uwy * vx < 0f)
				continue;

			// All three edge tests passed, so another remaining vertex lies inside or on the
			// candidate triangle, and it is not an ear.
			return false;
		}
		
		return true;
		
	}


}
