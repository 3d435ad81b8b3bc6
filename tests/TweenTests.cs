/*
 * Checks the Tween library under a simulated engine loop. Each test builds tweens, moves time
 * forward with EngineLoop.Run, then checks targets, callbacks and queries such as IsRunning and
 * Iterate. The constructor calls Fresh.Launch on a temp folder, and xUnit makes a new instance for
 * each test, so every test starts from that launch. The kit's ScaleTo replaces a tween of its kind
 * on the same object, while the builder's Scale leaves the running one alone.
 */
using System.IO;
using Start;
using UnityEngine;
using Xunit;

public class TweenTests
{
	public TweenTests()
	{
		Fresh.Launch(Path.Combine(Path.GetTempPath(), "tween-tests"));
	}

	// The kit's tweens reaching their ends is tested through its example (GameKitTests).
	[Fact]
	public void AKitTweenReplacesTheOneOfItsKindWhenItBegins()
	{
		var go = new GameObject("kit");
		Tween.ScaleTo(go, "x", 2, "time", 1);
		// Once its 0.2 delay ends, this tween takes over from the first and reaches 3 at 0.4, well
		// inside the 1.5 run. Only x is named, so y and z stay 1.
		Tween.ScaleTo(go, "x", 3, "time", 0.2f, "delay", 0.2f);
		EngineLoop.Run(1.5f);
		Assert.Equal(new Vector3(3, 1, 1), go.transform.localScale);
	}

	[Fact]
	public void NothingRunsBeforeStartAndDelayFiresOnce()
	{
		int fired = 0, idle = 0;
		// This tween is never Started, so its action never fires.
		Tween.Delay(0.1f, () => idle++);
		Tween.Delay(0.1f, () => fired++).Start();
		EngineLoop.Run(1);
		Assert.Equal(0, idle);
		Assert.Equal(1, fired);
	}

	[Fact]
	public void ANewTweenOfTheSameKindDoesNotReplaceTheRunningOne()
	{
		var go = new GameObject("node");
		var first = Tween.Scale(go, 1).To(2, 2).Start();
		first.Pause();
		// The first tween is paused, yet the new one still does not replace it. Iterate then
		// reports the first tween as the one on the transform.
		Tween.Scale(go, 0.2f).To(3, 3).Start();
		EngineLoop.Run(0.5f);
		Tween.Base found = null;
		Tween.Iterate(go.transform, t => found = t);
		Assert.Same(first, found);
		first.Unpause();
		// Paused time did not count. After Unpause, 1.2 seconds covers the first tween's whole
		// second. To(2, 2) sets x and y only, so z stays 1.
		EngineLoop.Run(1.2f);
		Assert.Equal(new Vector3(2, 2, 1), go.transform.localScale);
	}

	[Fact]
	public void StoppingATargetThatIsNoComponentRunsOnFinalButNotOnComplete()
	{
		var owner = new object();
		float last = -1;
		bool completed = false, final = false;
		Tween.Value(1).OnUpdate(f => last = f).Target(owner).OnComplete(() => completed = true).OnFinal(() => final = true).Start();
		EngineLoop.Run(0.5f);
		Assert.True(Tween.IsRunning(owner, null));
		// Stopping about halfway through a 1-second tween leaves the last update between 0.3 and
		// 0.6. OnFinal runs, but OnComplete does not.
		Tween.Stop(owner);
		Assert.InRange(last, 0.3f, 0.6f);
		Assert.True(final);
		Assert.False(completed);
		Assert.False(Tween.IsRunning(owner));
	}

	[Fact]
	public void ValueRunsFromZeroToOneAndToAloneStartsAtTheOtherEnd()
	{
		float up = -1, down = -1, first = -1;
		Tween.Value(0.2f).OnUpdate(f => up = f).Start();
		// With only To(0), the tween runs the other way: its first update is 1 and its last is 0.
		Tween.Value(0.2f).To(0).OnUpdate(f => { if (first < 0) first = f; down = f; }).Start();
		EngineLoop.Run(0.5f);
		Assert.Equal(1f, up);
		Assert.Equal(1f, first);
		Assert.Equal(0f, down);
	}

	[Fact]
	public void RealTimeTweensIgnoreTheTimeScale()
	{
		bool real = false, scaled = false;
		// A time scale of zero freezes scaled time, so only the RealTime delay can fire.
		Time.timeScale = 0;
		Tween.Delay(0.2f, () => real = true).RealTime.Start();
		Tween.Delay(0.2f, () => scaled = true).Start();
		EngineLoop.Run(0.5f);
		Assert.True(real);
		Assert.False(scaled);
	}

	[Fact]
	public void TagsPauseFindAndStopTweens()
	{
		float a = 0, b = 0;
		Tween.Value(1).OnUpdate(f => a = f).Tags("scene-1", "scene-1-actions").Start();
		Tween.Value(1).OnUpdate(f => b = f).Tags("other").Start();
		// The tween is paused through one of its two tags. IsRunning on its other tag is still
		// true, so a paused tween still counts as running.
		Tween.Pause("scene-1-actions");
		EngineLoop.Run(0.3f);
		Assert.Equal(0f, a);
		Assert.True(Tween.IsRunning(new[] { "scene-1" }));
		Tween.Unpause("scene-1-actions");
		EngineLoop.Run(0.3f);
		Assert.True(a > 0);
		// A tag that matches nothing does not stop the tag that matches from stopping its tween.
		Tween.Stop("scene-1", "nothing");
		Assert.False(Tween.IsRunning(new[] { "scene-1", "scene-1-actions" }));
		Assert.True(Tween.IsRunning(new[] { "other" }));
	}

	[Fact]
	public void LoopsAndPingPongsRepeat()
	{
		int reverses = 0, repeats = 0;
		bool completed = false;
		var go = new GameObject("node");
		// A 0.2 s looping ping-pong turns around several times in 1.35 s.
		Tween.Value(0.2f).PingPong.Loop.OnReverse(() => reverses++).OnRepeat(() => repeats++).Start();
		// Without Loop, a ping-pong goes to (4, 0, 0) and back once in 0.4 s, then completes at
		// zero.
		Tween.Move(go, 0.2f).To(4, 0, 0).PingPong.OnComplete(() => completed = true).Start();
		EngineLoop.Run(1.35f);
		Assert.True(reverses >= 2 && repeats >= 2);
		Assert.True(completed);
		Assert.Equal(Vector3.zero, go.transform.localPosition);
	}

	[Fact]
	public void EveryEaseTypeRunsFromZeroToOne()
	{
		foreach (Tween.EaseType type in System.Enum.GetValues(typeof(Tween.EaseType)))
		{
			float f = -1;
			var tween = Tween.Value(1).Ease(type).OnUpdate(v => f = v);
			// SetProgress calls OnUpdate even on a tween that was never started.
			tween.SetProgress(0);
			Assert.Equal(0f, f, 3);
			tween.SetProgress(1);
			Assert.Equal(1f, f, 3);
		}
	}

	[Fact]
	public void FinishJumpsToTheEndAndCompletes()
	{
		var go = new GameObject("node");
		int completed = 0;
		Tween.Base tween = null;
		// As TransformAction does, the completion finishes the tween that completes.
		tween = Tween.Scale(go, 1).To(2, 2, 2).Tags("bounce").OnComplete(() => { completed++; tween.Finish(); }).Start();
		EngineLoop.Run(0.2f);
		// Finish at 0.2 of one second jumps straight to the end values.
		Tween.Finish(go, "bounce");
		Assert.Equal(1, completed);
		Assert.Equal(new Vector3(2, 2, 2), go.transform.localScale);
	}

	[Fact]
	public void AnchoredMovesTheAnchoredPositionOnTheNamedAxisOnly()
	{
		var parent = new GameObject("canvas", typeof(RectTransform));
		var go = new GameObject("hint", typeof(RectTransform));
		go.transform.SetParent(parent.transform);
		var rect = (RectTransform) go.transform;
		rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 1);
		rect.anchoredPosition = new Vector2(5, 1250);
		// Anchored makes ToY change only the anchoredPosition's y, from 1250 to -100. x stays 5.
		go.transform.Move(0.3f, 0).ToY(-100).Anchored.Ease(Tween.Ease.easeOutQuart).Start();
		EngineLoop.Run(0.6f);
		Assert.Equal(new Vector2(5, -100), rect.anchoredPosition);
	}
}
