/// <summary>
/// Callbacks for the player entering or leaving a DragolaBatter and for its charging, with power.
/// </summary>
public interface DragolaBatterDelegate
{
	void OnPlayerEnterDragolaBatter(DragolaBatter sender);
	void OnPlayerExitDragolaBatter(DragolaBatter sender);
	void OnDragolaBatterStartCharging(DragolaBatter sender);
	void OnDragolaBatterCharging(DragolaBatter sender, int power);
}
