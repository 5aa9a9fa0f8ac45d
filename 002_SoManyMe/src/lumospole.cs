/*
 * Lights a pole when it is touched, provided the FILUMINA artifact mod is on, and records the
 * touch in the profile.
 */
using UnityEngine;
using SoManyMe;

public class LumosPole : MonoBehaviour {
	public bool debug;
	
	public ParticleSystem lightParticle;
	public Collider bodyCollider;
	public SFX touchSound;
	public SFXSet sound;
    
	int mIndex;
	bool mActivated;

	void Start() {
		// A pole already touched on this level starts lit with its trigger off; debug skips this
		// check.
		if (!debug && Preference.profile.HasTouchedLumosPole(World.current.levelKey)) {
			lightParticle.Play(true);
			bodyCollider.enabled = false;
		}
	}

	void OnTriggerEnter(Collider collider) {
		if (!Preference.profile.Mod(Artifact.FILUMINA)) { return; }

		{
			if (Preference.profile.TouchLumosPole(World.current.levelKey)) {
				// The achievement score is the number of touched poles, cast to a byte.
				Preference.profile.ReportAchievementScore(Achievement.SCORE_BONUS_LIGHT, (byte)Preference.profile.CountTouchedLumosPoles());
				Preference.profile.Commit();
			}
		}

		lightParticle.Play(true);
		bodyCollider.enabled = false;

		{
			sound.Play(touchSound);
			sound.RemoveAllSources(2f);
		}
	}
}
