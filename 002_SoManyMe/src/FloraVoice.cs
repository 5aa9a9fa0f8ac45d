/*
 * ScriptableObject asset grouping SFX references by expression, with numbered fields holding a
 * further clip for the same expression.
 */
using UnityEngine;

public class FloraVoice : ScriptableObject
{
	public SFX angry;
	public SFX angry2;
	public SFX cry;
	public SFX cry2;
	public SFX curious;
	public SFX curious2;
	public SFX excited;
	public SFX excited2;
	public SFX glad;
	public SFX happy;
	public SFX happy2;
	public SFX hello;
	public SFX scared;
	public SFX scream;
	
}
