/// <summary>
/// The screen corner where ChatBooth.SpawnChatCharacter places a chat character.
/// </summary>
public enum ChatAnchor
{
	BottomLeft,
	BottomRight
}
