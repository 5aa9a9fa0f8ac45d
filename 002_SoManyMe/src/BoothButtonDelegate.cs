/// <summary>
/// Callback for a click on a BoothButton, passed in as sender.
/// </summary>
public interface BoothButtonDelegate
{
	void OnClickBoothButton(BoothButton sender);
}
