/// <summary>
/// Receives clicks and mouse-overs of an AbilityRow, passed in as sender.
/// </summary>
public interface AbilityRowDelegate
{
	void OnClickAbilityRow(AbilityRow sender);
	void OnMouseOverAbilityRow(AbilityRow sender);
}
