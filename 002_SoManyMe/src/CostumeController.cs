/*
 * Pooled costume instance: poolIndex aliases costumeKey, and the two helpers retarget every
 * costume renderer's layer or render queue in one call.
 */
using UnityEngine;
using SoManyMe;

public class CostumeController : MonoBehaviour, ResourcePoolElement, GameObjectPoolElement
{
	/// <summary>
	/// Cached queue, so a repeated call with the same value does nothing; starts at 3000.
	/// </summary>
	int mRenderQueue = 3000;
	public int costumeKey;
	public int resourceIndex{get;set;}
	public int poolIndex
	{
		get{return costumeKey;}
		set{costumeKey = value;}
	}
	public bool isInPool{get;set;}
	
	public Transform body;
	public Transform cachedTransform
	{
		get{return body;}
	}
	public Animation clip;
	public Renderer[] costumeRenderers;
	public Vector2 size = Vector2.one;

	public void SetLayer(int layer)
	{
		for(int i = costumeRenderers.Length - 1; i >= 0; --i)
		{
			Renderer r = costumeRenderers[i];
			r.gameObject.layer = layer;
		}
	}
	
	public void SetRenderQueue(int queue)
	{
		if(mRenderQueue == queue)
			return;
		mRenderQueue = queue;
		Material lastMat = null;
		Material newMat = null;
		
		// Renderer.material makes an instanced copy. Consecutive renderers that shared the
		// material just copied are switched to that copy instead of each getting their own
		// instance.
		for(int i = costumeRenderers.Length - 1; i >= 0; --i)
		{
			Renderer r = costumeRenderers[i];
			if(r.sharedMaterial == lastMat && newMat != null)
				r.sharedMaterial = newMat;
			if(r.sharedMaterial.renderQueue == queue)
				continue;
			lastMat = r.sharedMaterial;
			r.material.renderQueue = queue;
			newMat = r.sharedMaterial;
		}
	}
	
	void OnDrawGizmos()
	{
		// A red cube flags an instance whose body or animation reference is unassigned.
		if(body == null || clip == null)
		{
			Gizmos.color = new Color(1,0,0,0.5f);
			Gizmos.DrawCube(transform.position + new Vector3(0, 0.5f, 0), Vector3.one);			
		}
	}
}
