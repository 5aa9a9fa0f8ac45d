/// <summary>
/// How a sound fades with distance; also the AudioSourceObjectPool pool index. The default,
/// AlwaysHeard, does not fade.
/// </summary>
public enum AudioCurve
{
	AlwaysHeard,
	Positional
}
