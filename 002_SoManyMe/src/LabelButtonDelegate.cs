/// <summary>
/// Callback for a click on a LabelButton, which is passed as sender.
/// </summary>
public interface LabelButtonDelegate
{
	void OnClickLabelButton(LabelButton sender);
}
