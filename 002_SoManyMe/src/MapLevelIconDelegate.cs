/// <summary>
/// Callbacks for a click or mouse-over on a MapLevelIcon, passed as sender.
/// </summary>
public interface MapLevelIconDelegate
{
	void OnClickMapLevelIcon(MapLevelIcon sender);
	void OnMouseOverMapLevelIcon(MapLevelIcon sender);
}
