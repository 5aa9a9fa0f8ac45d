/*
 * ScriptableObject asset mapping each expression name to an SFX clip.
 */
using UnityEngine;

public class BrainyVoice : ScriptableObject
{
	public SFX angry;
	public SFX curious;
	public SFX happy;
	public SFX hurt;
	public SFX mischief;
	public SFX regret;
	public SFX surprised;
	public SFX woo;
}
