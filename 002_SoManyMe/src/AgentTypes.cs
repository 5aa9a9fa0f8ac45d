/// <summary>
/// Agent kinds by role, cast to int as a Family id for World.SpawnAgent.
/// </summary>
public enum AgentTypes
{
	Proagonist = Family.FARGO
}
