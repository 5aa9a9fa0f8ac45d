/// <summary>
/// Level objects that World.AddResettable registers; World calls OnResetLevel on each of them when
/// the level is reset.
/// </summary>
public interface IResettable
{
	void OnResetLevel();
}
