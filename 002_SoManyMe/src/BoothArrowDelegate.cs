/// <summary>
/// Callback for a click on a BoothArrow, passed in as sender.
/// </summary>
public interface BoothArrowDelegate
{
	void OnClickBoothArrow(BoothArrow sender);
}
