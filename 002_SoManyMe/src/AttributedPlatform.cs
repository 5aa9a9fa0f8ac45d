using UnityEngine;

/// <summary>
/// Tag component that marks a platform's attributes for smoke particles.
/// </summary>
public class AttributedPlatform
	: MonoBehaviour
{
	public bool slope = false;  // whether the platform is sloped - this affects whether you should attach smoke particles etc.
	public AttributedPlatform root = null;   // a platform may optionally extend a 'root' (parent) platform - this restricts traversal by smoke particles etc. 
	
}
