/// <summary>
/// What a RocketTurret fires; Rocket.GetRocketKey gives its Family pool key.
/// </summary>
public enum RocketType
{
	SmallRocket,
	CommandoBullet
}
