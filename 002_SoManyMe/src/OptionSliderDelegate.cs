/// <summary>
/// Callbacks for a change or hover on an OptionSlider, passed as sender.
/// </summary>
public interface OptionSliderDelegate
{
	void OnChangeOptionSlider(OptionSlider sender);
	void OnHoverOptionSlider(OptionSlider sender);
}
