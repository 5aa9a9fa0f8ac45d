using UnityEngine;

/// <summary>
/// A key that agents carry (Agent.OnTouchKey, OnPassKey, ReleaseKey) and key triggers accept when
/// keyCode matches.
/// </summary>
public interface IKey
{
	int keyCode { get; }

	void PickKey(Transform container);
	void PlaceKey(Transform container);
	void ReleaseKey();
	void RespawnKey();
	void SetPosition(Vector3 point);
}
