/// <summary>
/// Callback for a click on a CharacterButton, passed in as sender.
/// </summary>
public interface CharacterButtonDelegate
{
	void OnClickCharacterButton(CharacterButton sender);
}
