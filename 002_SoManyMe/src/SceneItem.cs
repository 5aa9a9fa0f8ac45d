using UnityEngine;

public class SceneItem : MonoBehaviour {
	[HideInInspector]	public Scene			scene;
	public Color itemColor = new Color(0.9f, 0.9f, 0.9f);

#if PX_EDITOR
	public ItemTrackDesc trackInfo = new ItemTrackDesc();
#endif
	public SceneItemClip[] clips;

	int mNextClipIndex;
	float mCurrentClipEndTime;
	float mLastTime;
	SceneItemClip mCurrentClip;

	void Awake () {
		mLastTime = 0;
		mNextClipIndex = 0;
		mCurrentClipEndTime = 0;
		mCurrentClip = null;
	}

	public virtual void SetScene (Scene scene) {
		this.scene = scene;
	}

	public virtual string GetSceneItemName () {
		return gameObject.name;
	}

	public virtual Color GetSceneItemColor () {
		return itemColor;
	}

	public virtual void OnSceneUpdate (float time) {
		if (mCurrentClip == null && mNextClipIndex < clips.Length) {
			SetCurrentClip (mNextClipIndex);
		}
		if (mCurrentClip != null) {
			if (time >= mCurrentClipEndTime) {
				mCurrentClip.OnSceneUpdate(mCurrentClipEndTime);
				mCurrentClip = null;
			} else if (time >= mCurrentClip.startTime) {
				mCurrentClip.OnSceneUpdate(time);
			} else {
			}
		}
	}

	public virtual void OnEditorUpdate (float time, float dt) {
		if (mLastTime > time) {
			if (mCurrentClip == null) {
				for (int i = 0; i < clips.Length; ++i) {
					SceneItemClip clip = clips[i];
					if (clip == null)
						continue;
					float endTime = clip.startTime + clip.duration;
					if (time < endTime) {
						SetCurrentClip (i);
						break;
					}
				}
			}
			if (mCurrentClip != null) {
				if (mCurrentClip.startTime <= time && time <= mCurrentClipEndTime) {
					mCurrentClip.OnEditorUpdate(time, dt);
				} else {
					mCurrentClip = null;
					mNextClipIndex -= 1;
				}
			}
		} else {
			if (mCurrentClip == null && mNextClipIndex < clips.Length) {
				SetCurrentClip (mNextClipIndex);
			}
			if (mCurrentClip != null) {
				if (time >= mCurrentClipEndTime) {
					mCurrentClip.OnEditorUpdate(mCurrentClipEndTime, dt);
					mCurrentClip = null;
				} else if (time >= mCurrentClip.startTime) {
					mCurrentClip.OnEditorUpdate(time, dt);
				} else {
				}
			}
		}
		mLastTime = time;
	}

	public virtual void OnSceneStart () {
		int clipCount = clips.Length;
		for (int i = 0; i < clipCount; ++i) {
			SceneItemClip clip = clips[i];
			if (clip == null)
				continue;
			clip.OnSceneStart ();
		}
	}
	
	public virtual void OnSceneEnd () {
		int clipCount = clips.Length;
		for (int i = 0; i < clipCount; ++i) {
			SceneItemClip clip = clips[i];
			if (clip == null)
				continue;
			clip.OnSceneEnd ();
		}
	}

	protected virtual void OnChangeClip (SceneItemClip clip) {
	}

	void SetCurrentClip (int index) {
		if (clips == null)
			return;

		SceneItemClip newClip = clips[index];
		if (mCurrentClip != newClip) {
			OnChangeClip (newClip);
			mCurrentClip = newClip;
		}
		if (mCurrentClip != null) {
			mCurrentClip.item = this;
			mCurrentClip.index = index;
			mCurrentClipEndTime = mCurrentClip.startTime + mCurrentClip.duration;
		} else {
			mCurrentClipEndTime = 0;
		}
		mNextClipIndex = index + 1;
	}
	
	public void GizmosDrawArrow (Vector3 from, Vector3 to) {
		Gizmos.DrawLine (from, to);

		Vector3 p = from - to;
		if (p.sqrMagnitude > 0) {
			Vector3 c = Quaternion.Euler (0, 0, 90) * p;
			c = c.normalized * 0.15f;
			Vector3 n = p.normalized * 0.3f;
			Gizmos.DrawLine (to, to - c + n);
			Gizmos.DrawLine (to, to + c + n);
		}
	}
}
