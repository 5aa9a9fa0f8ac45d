/// <summary>
/// Callbacks that name the TankieTurret as sender when the player enters or exits it.
/// </summary>
public interface TankieTurretDelegate
{
	void OnPlayerEnterTankieTurret(TankieTurret sender);
	void OnPlayerExitTankieTurret(TankieTurret sender);
}
