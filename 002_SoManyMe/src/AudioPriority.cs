/// <summary>
/// Priority passed to AudioSourceObject.PlayClip as an int; UISounds marks a system sound.
/// </summary>
public enum AudioPriority
{
	General,
	UISounds
}
