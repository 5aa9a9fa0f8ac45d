using System.IO;
using UnityEngine;
using Xunit;

public class BonusTests : Fresh {

	[Fact]
	public void J44_BonusEndGateBanksTheCoinReportsAndLoadsHome() {
		Stage.Start("levelx-10", "BonusEndGate");
		// The leader takes both coins, the one at the gate and the far one, and presses action back at the gate.
		Program.Run(new StringReader("wait 1\npress Return\nwait 4\nhold LeftArrow\nwait 0.4\nrelease LeftArrow\nhold RightArrow\nwait 1.8\nrelease RightArrow\nhold LeftArrow\nwait 1.7\nrelease LeftArrow\nwait 0.5\npress UpArrow\nwait 5\n"));
		Assert.Equal("home", Application.loadedLevelName);
		SoManyMe.Preference.RestoreProfile(SoManyMe.Preference.profile);
		Assert.True(SoManyMe.Preference.profile.HasAcquiredLevelCoin(SoManyMe.Level.LVL_X_10, 0));
		Assert.True(SoManyMe.Preference.profile.HasAcquiredLevelCoin(SoManyMe.Level.LVL_X_10, 1));
		Assert.NotEqual(0, SoManyMe.Preference.profile.GetAchievementStatus(SoManyMe.Achievement.BONUS_MILLIONAIRE));
	}

	[Fact]
	public void J44_BonusQuestionAnsweredRightPlaysTheCorrectSound() {
		Enter("levelx-01", "BonusQuestionScene");
		BonusQuestionScene scene = Find<BonusQuestionScene>();
		// The leader walks into the station, which asks the opening question (B is right), then on to answer B.
		Program.Run(new StringReader("hold LeftArrow\nwait 0.4\nrelease LeftArrow\nwait 1\n"));
		Assert.Equal("Filo is me.", scene.choiceLabels[1].text);
		Program.Run(new StringReader("hold RightArrow\nwait 2.8\nrelease RightArrow\n"));
		Assert.Contains(Object.FindObjectsOfType(typeof(AudioSourceObject)), a => scene.correctSound.ContainsClip(((AudioSourceObject)a).sound.clip) && ((AudioSourceObject)a).sound.isPlaying);
		// On to the next station, which asks another question.
		Program.Run(new StringReader("hold RightArrow\nwait 2.8\nrelease RightArrow\nwait 1\n"));
		Assert.NotEqual("Who are you?", scene.questionLabel.text);
	}

	[Fact]
	public void J44_BonusWarpGateSurvivesAResetAndBanksBothCoins() {
		Enter("levelx-01", "BonusWarpGate", "Spike");
		// The leader takes the far coin, then walks into the spike by the gate: the level resets and the family comes back.
		Program.Run(new StringReader("hold RightArrow\nwait 1.4\nrelease RightArrow\nhold LeftArrow\nwait 2\nrelease LeftArrow\nwait 3\n"));
		Assert.NotNull(World.current.player);
		// The leader takes the far coin again and dies at once: the reset brings the coin back, and it stays.
		BonusCoinItem far = Find<BonusWarpGate>().coins[1];
		Program.Run(new StringReader("hold RightArrow\nwait 1.4\nrelease RightArrow\n"));
		World.current.fargo.OnDead();
		Stage.Wait(3f);
		Assert.True(far.gameObject.activeSelf);
		// Without a spike: the leader takes both coins and presses action at the gate, which banks them.
		Enter("levelx-01", "BonusWarpGate");
		Program.Run(new StringReader("hold LeftArrow\nwait 0.4\nrelease LeftArrow\nhold RightArrow\nwait 1.8\nrelease RightArrow\nhold LeftArrow\nwait 1.7\nrelease LeftArrow\nwait 0.5\npress UpArrow\nwait 3\n"));
		Assert.Equal("home", Application.loadedLevelName);
		SoManyMe.Preference.RestoreProfile(SoManyMe.Preference.profile);
		Assert.True(SoManyMe.Preference.profile.HasAcquiredLevelCoin(SoManyMe.Level.LVL_X_01, 0));
		Assert.True(SoManyMe.Preference.profile.HasAcquiredLevelCoin(SoManyMe.Level.LVL_X_01, 1));
	}
}
