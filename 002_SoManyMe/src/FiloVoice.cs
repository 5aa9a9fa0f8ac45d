/*
 * ScriptableObject asset of expression SFX; WaterfallScene plays its surprised2 and happy entries.
 */
using UnityEngine;

public class FiloVoice : ScriptableObject
{
	public SFX angry;
	public SFX curious;
	public SFX curious2;
	public SFX hello;
	public SFX happy;
	public SFX mischief;
	public SFX question;
	public SFX regret;
	public SFX regret2;
	public SFX surprised;
	public SFX surprised2;
	public SFX what;
}
