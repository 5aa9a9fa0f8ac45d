/// <summary>
/// Something a Tankie can aim at (World.AddTankTarget); GetTankTarget returns null once it no longer
/// counts as a target.
/// </summary>
public interface ITankTarget
{
	Agent GetTankTarget();
}
