/*
 * Holds only a tip vector for a contracting line, with no behaviour.
 */
using UnityEngine;

public class RageSporeContractingLine : MonoBehaviour
{
	public Vector3 contractingLineTip;
}
