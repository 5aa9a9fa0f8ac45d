/*
 * ScriptableObject asset of SFX per expression; numbered fields hold a second clip.
 */
using UnityEngine;

public class Cloud9Voice : ScriptableObject
{
	public SFX explain;
	public SFX halt;
	public SFX laugh;
	public SFX laugh2;
	public SFX pissed;
	public SFX pissed2;
	public SFX threaten;
	public SFX threaten2;
}
