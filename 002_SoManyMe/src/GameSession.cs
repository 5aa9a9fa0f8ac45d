/// <summary>
/// What lasts for one run of the game, across level loads but not saved: whether the start booth
/// (the intro) has been shown.
/// </summary>
public class GameSession
{
	static GameSession sInstance;

	public bool hasIntro;

	public static GameSession GetInstance()
	{
		if (sInstance == null) {
			sInstance = new GameSession();
		}
		return sInstance;
	}
}
