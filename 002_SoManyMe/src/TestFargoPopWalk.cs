/*
 * Each frame copies the fargo and asimov positions, and their difference, into public fields that
 * can be read in the inspector; both transforms must be assigned.
 */
using UnityEngine;

/// <summary>
/// Test fargo pop walk.
/// </summary>
public class TestFargoPopWalk : MonoBehaviour
{
    public Transform fargo;
    public Transform asimov;

    public Vector3 fargoPoint;
    public Vector3 asimovPoint;
    public Vector3 delta;

    // ------------------------------------------------------------
	private void Update()
	{
        fargoPoint = fargo.position;
        asimovPoint = asimov.position;

        delta = fargoPoint - asimovPoint;
	}
}
