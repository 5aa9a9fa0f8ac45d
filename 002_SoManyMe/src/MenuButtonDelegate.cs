/// <summary>
/// Callback for a click on a MenuButton, which is passed as sender.
/// </summary>
public interface MenuButtonDelegate
{
	void OnClickMenuButton(MenuButton sender);
}
