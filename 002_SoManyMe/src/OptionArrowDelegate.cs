/// <summary>
/// Callback for a click on an OptionArrow, which is passed as sender.
/// </summary>
public interface OptionArrowDelegate
{
	void OnClickOptionArrow(OptionArrow sender);
}
