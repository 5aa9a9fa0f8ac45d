using System;
using UnityEngine;
using Xunit;

public class BossTests : Fresh {

	static T Find<T>() where T : UnityEngine.Object {
		return (T)UnityEngine.Object.FindObjectOfType(typeof(T));
	}

	/// The boss level with the fight's scene placed, the title pressed away, the fight started as its intro starts it.
	static T Fight<T>(string level) where T : ChatScene {
		Stage.Start(level, typeof(T).Name);
		Stage.Wait(1f);
		Stage.Press(KeyCode.Return);
		T scene = Find<T>();
		scene.Play();
		Stage.Wait(3f);
		return scene;
	}

	/// A rocket hits the boss, as the game delivers it, once a second (the chat pressed on) until the level is left.
	static void HitUntilLeft(string level, Action<Agent> hit) {
		for (int i = 0; i < 200 && Application.loadedLevelName == level; i++) {
			hit(World.current.SpawnAgent(Family.SMALL_ROCKET, Vector3.zero, Quaternion.identity));
			Stage.Wait(1f);
			Stage.Press(KeyCode.Return);
		}
	}

	/// The defeat's story and artifact, read back from the committed profile.
	static void AssertEarned(int story, int artifact) {
		SoManyMe.Preference.RestoreProfile(SoManyMe.Preference.profile);
		Assert.True(SoManyMe.Preference.profile.HasEarnStory(story));
		Assert.NotEqual(0, SoManyMe.Preference.profile.GetArtifactStatus(artifact));
	}

	[Fact]
	public void J38_JuggernautDefeatedByRocketsEarnsTheVolcanoKeyAndGoesHome() {
		JuggernautBattleScene scene = Fight<JuggernautBattleScene>("level2-8");
		Juggernaut boss = scene.juggernaut;
		HitUntilLeft("level2-8", rocket => scene.OnJuggernautHitRocket(boss, rocket, boss.body.position));
		Assert.Equal("home", Application.loadedLevelName);
		AssertEarned(39, 21);
	}
}
