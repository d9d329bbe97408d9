// A feedback step of the game finishes through its tween under the engine stand-in's frame loop.
using Battleship;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class LibsTests : EngineTest
{
	[Fact]
	public void GameTweenCompletesAfterItsTimeUnderTheFrameLoop()
	{
		var group = new GameObject("panel").AddComponent<CanvasGroup>();
		var fade = new FeedbackFadeCanvasGroup(group, 0f, 1f, 0.5f);
		fade.OnStart();
		for (int i = 0; i < 29; i++) EngineLoop.Step(1f / 60f);
		Assert.False(fade.IsFinished());
		Assert.InRange(group.alpha, 0.9f, 0.99f);
		EngineLoop.Step(1f / 60f);
		EngineLoop.Step(1f / 60f);
		Assert.True(fade.IsFinished());
		Assert.Equal(1f, group.alpha);
	}
}
