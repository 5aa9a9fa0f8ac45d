using System.Collections;
using UnityEngine;

/// <summary>
/// After the last chase: the smoking Juggernaut runs off to the right and is removed, its flight
/// is kept in the profile, then the player gets control back and the level goes on.
/// </summary>
public class JuggernautFleeScene : ChatScene
{
	public Juggernaut juggernaut;
	public Transform fleePoint;
	public Transform focusTarget;
	/// <summary>
	/// The run is cut short after this many seconds, so a Juggernaut that finds no footing cannot
	/// hold the scene forever.
	/// </summary>
	public float fleeTimeout = 6.0f;

	public override IEnumerator StepPlay()
	{
		// Handed over by the chase scene; without a Juggernaut there is nothing to run off.
		if (juggernaut == null)
			yield break;

		ChatBooth chat = World.current.chat;
		yield return chat.BeginShortScene();

		Fargo player = World.current.fargo;
		if (player != null)
		{
			player.StartManualControl();
			player.FaceRight();
		}

		if (focusTarget != null)
		{
			World.camera.FlyTo(focusTarget, 2.0f);
		}

		juggernaut.StartManualControl();
		juggernaut.SetCollidersEnable(false);
		juggernaut.EmitSmoke(true);
		juggernaut.mode = Juggernaut.MODE_FAST_RUNNER;
		juggernaut.FaceRight();

		// Not awaited: the loop below ends the run at the flee point or at the timeout.
		juggernaut.WalkTo(fleePoint.position.x);
		float timer = 0.0f;
		while (juggernaut.body.position.x < fleePoint.position.x && timer < fleeTimeout)
		{
			timer += Time.deltaTime;
			yield return null;
		}

		// Despawning stops the Juggernaut's walk and clears its smoke and mode.
		World.current.DespawnAgent(juggernaut);
		juggernaut = null;
		// The flight is kept: the home opens its last three tunnels on it.
		SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.JUGGERNAUT_FLEE);
		SoManyMe.Preference.profile.Commit();

		World.camera.Resume();
		World.current.RestoreFargoControls();
		yield return chat.EndShortScene();
	}
}
