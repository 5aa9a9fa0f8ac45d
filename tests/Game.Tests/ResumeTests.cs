/*
 * Checks the resume location. Starting a startable level stores its scene index under LocationKey,
 * both in PlayerPrefs and in the prefs file under home. Loading the prelude afterwards leaves that
 * value unchanged.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class ResumeTests : Fresh {

	[Fact]
	public void J13_StartableLevelIsSavedAsTheResumeLocation() {
		Stage.Start("level1-1");
		Assert.Equal(Engine.scenes.IndexOf("level1-1"), PlayerPrefs.GetInt("LocationKey"));
		Assert.Contains("LocationKey", File.ReadAllText(Path.Combine(home, ".config", "unity3d", "prefs")));

		// The prelude is no startable level: the saved location stays.
		Engine.LoadNow("prelude");
		Assert.Equal(Engine.scenes.IndexOf("level1-1"), PlayerPrefs.GetInt("LocationKey"));
	}
}
