/// <summary>
/// Callbacks for a click or hover on an OptionButton, passed as sender.
/// </summary>
public interface OptionButtonDelegate
{
	void OnClickOptionButton(OptionButton sender);
	void OnHoverOptionButton(OptionButton sender);
}
