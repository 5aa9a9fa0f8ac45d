/*
 * ScriptableObject asset holding one SFX reference per named expression.
 */
using UnityEngine;

public class SturdyVoice : ScriptableObject
{
	public SFX happy;
	public SFX hello;
	public SFX ooh;
	public SFX regret;
	public SFX surprised;
	public SFX surprised2;
	public SFX whoa;
}
