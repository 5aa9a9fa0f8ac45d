/// <summary>
/// Callback for a click on a CostumeButton, passed in as sender.
/// </summary>
public interface CostumeButtonDelegate
{
	void OnClickCostumeButton(CostumeButton sender);
}
