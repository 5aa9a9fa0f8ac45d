/*
 * Unlocks tunnel gates 5, 4 and 3 in that order during a short scene, each with the unlock sound
 * and a firework at its key holder, 0.5 s apart. The scene starts 1 s after StepPlay begins, saves
 * UNLOCK_TUNNEL_345 0.5 s after the last gate, and ends the short scene last.
 */
using UnityEngine;
using System.Collections;
using SoManyMe;

public class UnlockTunnel345Scene : ChatScene 
{
	public bool debug;
	public	Transform focus;
	public	TunnelGate	gate3;
	public	TunnelGate	gate4;
	public	TunnelGate	gate5;
	public	FiloVoice filoVoice;
	public	SFX			unlockSound;
	public SFXSet sound;

	public override IEnumerator StepPlay()
	{
		yield return new WaitForSeconds(1f);

		ChatBooth chat = World.current.chat;

		yield return chat.BeginShortScene();
		World.camera.FlyTo(focus, 3);
		// The first unlock comes 1.5 s into the 3 s camera flight.
		yield return new WaitForSeconds(1.5f);

		gate5.UnlockGate();
		sound.Play(unlockSound);
		World.current.SpawnAgent(Family.FX_FIREWORK, gate5.keyHolder.position, Quaternion.identity);
		
		yield return new WaitForSeconds(0.5f);
		gate4.UnlockGate();
		sound.Play(unlockSound);
		World.current.SpawnAgent(Family.FX_FIREWORK, gate4.keyHolder.position, Quaternion.identity);

		yield return new WaitForSeconds(0.5f);
		gate3.UnlockGate();
		sound.Play(unlockSound);
		World.current.SpawnAgent(Family.FX_FIREWORK, gate3.keyHolder.position, Quaternion.identity);

		yield return new WaitForSeconds(0.5f);
		Preference.profile.EarnStory(Story.UNLOCK_TUNNEL_345);
		Preference.profile.Commit();

		yield return chat.EndShortScene();

		yield break;
	}
}
