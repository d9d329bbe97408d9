// Tests of the library stand-ins of issue 3 (LeanTween, I2.Loc), run on the engine stand-in's frame loop.
using System;
using Battleship;
using I2.Loc;
using TMPro;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class LibsTests : IDisposable
{
	public LibsTests() { EngineLoop.Reset(); }

	public void Dispose() { EngineLoop.Reset(); }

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

	[Fact]
	public void PingPongRunsUntilCancelledAndDelayedCallRunsAfterItsDelay()
	{
		int updates = 0, completes = 0;
		bool called = false;
		var glow = LeanTween.value(0f, 1f, 0.25f).setLoopPingPong().setOnUpdate(v => updates++).setOnComplete(() => completes++);
		LeanTween.delayedCall(0.5f, () => called = true).setDelay(0.5f);
		for (int i = 0; i < 50; i++) EngineLoop.Step(1f / 60f);
		Assert.False(called);
		for (int i = 0; i < 20; i++) EngineLoop.Step(1f / 60f);
		Assert.True(called);
		Assert.Equal(70, updates);
		LeanTween.cancel(glow.id);
		EngineLoop.Step(1f / 60f);
		Assert.Equal(70, updates);
		Assert.Equal(0, completes);
	}

	[Fact]
	public void UntranslatedTermComesBackAsItselfAndLocalizeShowsIt()
	{
		Assert.Equal("No/Such/Term", LocalizationManager.GetTermTranslation("No/Such/Term"));
		var label = new GameObject("label").AddComponent<TextMeshProUGUI>();
		var localize = label.gameObject.AddComponent<Localize>();
		localize.Term = "Hello";
		Assert.Equal("Hello", label.text);
	}
}
