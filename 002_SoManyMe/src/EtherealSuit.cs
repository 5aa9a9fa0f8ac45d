/*
 * An Agent subtype whose family property returns Family.ETHEREAL_SUIT.
 */
using UnityEngine;

public class EtherealSuit:Agent
{
	public override int family { get { return Family.ETHEREAL_SUIT; } }
	
	public void SetRenderQueue(int renderQueue)
	{
	}
}
