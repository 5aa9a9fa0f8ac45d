using UnityEngine;
using Xunit;

public class LegacyTests : Fresh {

	[Fact]
	public void J59_TimeoutRemovesItsObjectAfterItsTime() {
		Stage.Start("level1-1", "Timeout");
		Timeout timeout = (Timeout)Object.FindObjectOfType(typeof(Timeout));
		timeout.timeout = 1f;
		Stage.Wait(0.9f);
		Assert.True(timeout != null);
		Stage.Wait(0.2f);
		Assert.True(timeout == null);
	}
}
