/// <summary>
/// Callbacks for a click or mouse-over on a MapIsland, passed as sender.
/// </summary>
public interface MapIslandDelegate
{
	void OnClickMapIsland(MapIsland sender);
	void OnMouseOverMapIsland(MapIsland sender);
}
