/*
 * Exposes four public methods with no parameters, each playing one assigned sound effect through
 * the SFX set held in sound.
 */
using UnityEngine;

public class DuffonBattleArmClip : MonoBehaviour {
	public SFXSet sound;

	public SFX juggEngineSound;

	public SFX metalAssembleSound;

	public SFX metalDisassembleSound;

	public SFX engineStartSound;

	public void PlayJuggEngineSound() {
		sound.Play(juggEngineSound);
	}

	public void PlayMetalAssembleSound() {
		sound.Play(metalAssembleSound);
	}

	public void PlayMetalDisassembleSound() {
		sound.Play(metalDisassembleSound);
	}

	public void PlayEnginStartSound() {
		sound.Play(engineStartSound);
	}
}
