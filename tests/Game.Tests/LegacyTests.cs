using UnityEngine;
using Xunit;

public class LegacyTests : Fresh {

	[Fact]
	public void J59_TimeoutRemovesItsObjectAndTheEmitterStopsAfterItsDelay() {
		Stage.Start("level1-1", "Timeout", "Car", "LevelBounds", "StopEmittingAfterDelay");
		Timeout timeout = (Timeout)Object.FindObjectOfType(typeof(Timeout));
		timeout.timeout = 1f;
		Stage.Wait(0.9f);
		Assert.True(timeout != null);
		// StopEmittingAfterDelay's Main has switched its emitter off after its delay.
		Assert.False(Find<StopEmittingAfterDelay>().particleEmitter.emit);
		Stage.Wait(0.2f);
		Assert.True(timeout == null);

		// 003's LevelBounds: the car that leaves the last bounds goes back to its start.
		Car car = (Car)Object.FindObjectOfType(typeof(Car));
		car.gameObject.AddComponent<BoxCollider>();
		Stage.Frames(2);
		Assert.Equal(1, car.insideBoundsCount);
		car.transform.position = new Vector3(50f, 0f, 0f);
		Stage.Frames(2);
		Assert.Equal(Vector3.zero, car.transform.position);
	}
}
