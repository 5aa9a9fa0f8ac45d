/// <summary>
/// What DuffonMainScene does when Duffon reaches a DuffonWaypoint.
/// </summary>
public enum DuffonWaypointAction
{
	None,
	LeftAttack,
	RightAttack,
	LeftScream,
	RightScream,
	Checkpoint,
	FargoCheckpoint,
	BossFight,
	BossFight2,
	BossFight3,
	BossFight3StartLine,
	EndScene
}
