using System.IO;
using UnityEngine;
using Xunit;

public class BonusTests : Fresh {

	[Fact]
	public void J44_BonusEndGateBanksTheCoinReportsAndLoadsHome() {
		Stage.Start("levelx-10", "BonusEndGate");
		// The leader walks over the coin to the gate and presses action.
		Program.Run(new StringReader("wait 1\npress Return\nwait 4\nhold LeftArrow\nwait 0.4\nrelease LeftArrow\nwait 0.5\npress UpArrow\nwait 5\n"));
		Assert.Equal("home", Application.loadedLevelName);
		SoManyMe.Preference.RestoreProfile(SoManyMe.Preference.profile);
		Assert.True(SoManyMe.Preference.profile.HasAcquiredLevelCoin(SoManyMe.Level.LVL_X_10, 0));
		Assert.NotEqual(0, SoManyMe.Preference.profile.GetAchievementStatus(SoManyMe.Achievement.BONUS_MILLIONAIRE));
	}
}
