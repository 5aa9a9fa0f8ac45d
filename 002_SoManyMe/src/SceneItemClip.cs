using UnityEngine;

/// <summary>
/// One clip on a SceneItem's track: it runs from startTime for duration seconds of scene time. The
/// item hands itself and the clip's slot to the clip when the clip becomes current, so item, index
/// and scene are known from the clip's first update on.
/// </summary>
public class SceneItemClip : MonoBehaviour {
	public float startTime;
	public float duration = 1f;

	[HideInInspector]	public int				index;

	SceneItem mItem;

	/// <summary>
	/// Setting the item goes through SetSceneItem, so subclasses that keep a typed parent (see
	/// AgentItemClip) learn of it whenever SceneItem makes the clip current.
	/// </summary>
	public SceneItem item {
		get {
			return mItem;
		}
		set {
			SetSceneItem (value);
		}
	}

	/// <summary>
	/// The scene that runs the item; Scene assigns it to its items before each update.
	/// </summary>
	public Scene scene {
		get {
			if (mItem == null)
				return null;
			return mItem.scene;
		}
	}

	/// <summary>
	/// The nearest clip before this one on the item's track, skipping empty slots; null for the
	/// first clip or while the item is unknown.
	/// </summary>
	public SceneItemClip PreviousClip {
		get {
			if (mItem == null || mItem.clips == null)
				return null;
			SceneItemClip[] clips = mItem.clips;
			int i = index;
			// index is written when the clip becomes current; before that the slot is looked up.
			if (i < 0 || i >= clips.Length || clips[i] != this) {
				i = System.Array.IndexOf (clips, this);
			}
			for (--i; i >= 0; --i) {
				if (clips[i] != null)
					return clips[i];
			}
			return null;
		}
	}

	public virtual void SetSceneItem (SceneItem item) {
		mItem = item;
	}

	public virtual string GetSceneItemClipName () {
		return gameObject.name;
	}

	/// <summary>
	/// Clips take their item's track colour unless they have one of their own.
	/// </summary>
	public virtual Color GetSceneItemClipColor () {
		if (mItem != null)
			return mItem.GetSceneItemColor ();
		return new Color(0.9f, 0.9f, 0.9f);
	}

	/// <summary>
	/// Called on every clip of the item when the scene plays from idle, before any update; clips
	/// reset their once-per-run state here. The base clip keeps no such state.
	/// </summary>
	public virtual void OnSceneStart () {
	}

	/// <summary>
	/// Called each frame while scene time is inside the clip, and once more with the end time when
	/// the clip is passed. The base clip does nothing over time.
	/// </summary>
	public virtual void OnSceneUpdate (float sceneTime) {
	}

	/// <summary>
	/// Called on every clip of the item when the scene ends. The base clip has nothing to undo.
	/// </summary>
	public virtual void OnSceneEnd () {
	}

	/// <summary>
	/// The editor's preview of the clip at sceneTime. The base clip shows no preview: running its
	/// scene effect outside play would change the edited scene.
	/// </summary>
	public virtual void OnEditorUpdate (float sceneTime, float dt) {
	}

	/// <summary>
	/// Where the item stands when the clip ends: the clip's own position, which is the target of
	/// the moving clips.
	/// </summary>
	public virtual Vector3 GetEndPoint () {
		return transform.position;
	}

	/// <summary>
	/// 0 before startTime, 1 from the end on; a clip of no length is done as soon as it starts.
	/// </summary>
	protected float GetProgress (float sceneTime) {
		if (duration <= 0 || sceneTime >= startTime + duration)
			return sceneTime >= startTime ? 1f : 0f;
		return Mathf.Clamp01 ((sceneTime - startTime) / duration);
	}

	/// <summary>
	/// The start is where the previous clip of the item leaves it. Without a previous clip the
	/// result is false and point holds the item's position (or the clip's, with no item).
	/// </summary>
	protected bool TryGetStartPoint (out Vector3 point) {
		SceneItemClip previous = PreviousClip;
		if (previous != null) {
			point = previous.GetEndPoint ();
			return true;
		}
		point = mItem != null ? mItem.transform.position : transform.position;
		return false;
	}

	/// <summary>
	/// Where the item is expected t seconds after the clip's start, on a straight line from the
	/// start point to the clip's position. Uses the clip's position rather than GetEndPoint, since
	/// a subclass may compute its end point from this prediction.
	/// </summary>
	protected virtual bool TryGetPredictPoint (float t, out Vector3 point) {
		Vector3 start;
		if (TryGetStartPoint (out start)) {
			float p = duration > 0 ? Mathf.Clamp01 (t / duration) : 1f;
			point = Vector3.Lerp (start, transform.position, p);
			return true;
		}
		point = transform.position;
		return false;
	}

	/// <summary>
	/// Draws the arrow the same way as the item does.
	/// </summary>
	protected void GizmosDrawArrow (Vector3 from, Vector3 to) {
		if (mItem != null) {
			mItem.GizmosDrawArrow (from, to);
		} else {
			Gizmos.DrawLine (from, to);
		}
	}
}
