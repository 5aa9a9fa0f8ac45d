using UnityEngine;

/// <summary>
/// Ethereal suit power-up agent; SetRenderQueue currently does nothing with its value.
/// </summary>
public class EtherealSuit:Agent
{
	public override int family { get { return Agent.ETHEREAL_SUIT; } }
	
	public void SetRenderQueue(int renderQueue)
	{
	}
}
