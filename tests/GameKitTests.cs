/*
 * Each case builds the gamekit example afresh from its png, drives the host with lines in screen
 * pixels (tap x y, drag from x y to x y over seconds, wait seconds), and checks components found
 * by object name or the host's dump. A pixel maps to world units as (x - 512) * 0.01 and (y - 384)
 * * 0.01, so tap 212 484 lands at (-3, 1).
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The kit's jobs through the example "gamekit <png>" as the start builds it (1024x768, 1 px = 0.01 unit, centre 512,384).
public class GameKitTests
{
	readonly Start.Host host = new Start.Host(new StringWriter());

	/// <summary>
	/// xUnit makes a new instance for each case, so this launch and build run before every case.
	/// </summary>
	public GameKitTests()
	{
		Fresh.Launch(Path.Combine(Path.GetTempPath(), "gamekit-tests"));
		Start.GameKitProgram.Build(new[] { Path.Combine(AppContext.BaseDirectory, "data", "gamekit.png") });
	}

	void Run(params string[] lines) { foreach (var line in lines) host.Execute(line); }
	static T Find<T>(string name) { return Start.Host.Find(name).GetComponent<T>(); }

	[Fact]
	public void ObjectsAreBuiltFromTheImageAtItsSizeAndAnchor()
	{
		var dump = Start.Host.Dump();
		// A 64 by 48 image centred on its origin gives a mesh corner of (-32,-24) in pixels.
		Assert.Contains("sprite [opacity 1] [mesh at -32,-24 size 64x48] [texture gamekit]", dump);
		Assert.Contains("diced [opacity 1] [mesh at -48,-60 size 48x60] [texture gamekit]", dump);
	}

	[Fact]
	public void TapAndDragReachTheTouchedObjectOnOpaquePixelsOnly()
	{
		var sprite = Find<GKObject>("sprite");
		int taps = 0;
		var drag = Vector2.zero;
		sprite.onTap += (self, count) => taps++;
		sprite.onDrag += (finger, self, delta) => drag = delta;
		Run("tap 184 464");
		Assert.Equal(0, taps);
		// The drag spans 60 pixels, which at 0.01 unit each is the 0.6 expected; the handler keeps
		// only the last delta it receives.
		Run("tap 212 484", "drag 212 484 272 484 0.2");
		Assert.Equal(1, taps);
		Assert.Equal(0.6f, drag.x, 3);
	}

	[Fact]
	public void ButtonGrowsWhilePressedAndChoicesActAsARadioGroup()
	{
		Run("tap 412 284");
		Assert.Equal(1.2f, Find<Transform>("button").localScale.x, 3);
		Run("wait 1", "tap 612 284", "tap 712 284");
		Assert.Equal(1f, Find<Transform>("button").localScale.x, 3);
		Assert.Equal(new[] { false, true, false }, new[] { "choice0", "choice1", "choice2" }.Select(n => Find<GKButton>(n).pressed));
	}

	[Fact]
	public void TextIsLaidOutInWrappedLines()
	{
		Run("wait 0.1");
		Assert.Contains("label [opacity 1] [mesh at -56,-24 size 112x52] [text \"Hello GameKit\"]", Start.Host.Dump());
	}

	[Fact]
	public void FrameAnimationShowsItsFrameRanges()
	{
		// The waits add up, so the frame ranges are checked at 0.1, 0.5, 0.8 and 1.1 s.
		foreach (var (wait, frames) in new[] { ("0.1", "0-2"), ("0.4", "3-5,8"), ("0.3", "6-"), ("0.3", "3-5,8 6-") })
		{
			Run("wait " + wait);
			Assert.Contains("frames [frames " + frames + "]", Start.Host.Dump());
		}
	}

	[Fact]
	public void MusicFadesInAndOutWhenMuted()
	{
		var music = Find<AudioSource>("music");
		Run("wait 1");
		Assert.Equal(1f, music.volume, 3);
		// This is the same point the button case taps. After 0.3 s of fading the volume lies
		// between the ends, and a second later it is 0 and muted.
		Run("tap 412 284", "wait 0.3");
		Assert.InRange(music.volume, 0.1f, 0.9f);
		Run("wait 1");
		Assert.True(music.volume == 0 && music.mute);
	}

	[Fact]
	public void EachTweenReachesItsEndValue()
	{
		Run("tap 212 484", "wait 1");
		var diced = Find<GKObject>("diced");
		Assert.True(diced.transform.localPosition == new Vector3(1, 1.5f) && diced.transform.localScale == new Vector3(2, 2, 1));
		Assert.Equal(0.5f, diced.opacity, 3);
		Assert.Equal("value 100", Find<GKText>("label").text);
	}

	[Fact]
	public void AnchorPlacesTheImageAroundItsOrigin()
	{
		foreach (GameKit.Anchor a in Enum.GetValues(typeof(GameKit.Anchor)))
		{
			var min = GameKit.CreateObject(null, "o", new Texture2D(64, 48), a).mesh.bounds.min;
			// Column a % 3 and row a / 3 set the corner. Anchor 4 is column 1, row 1, so min is
			// (-0.32,-0.24) and the 0.64 by 0.48 image is centred. Row 0 puts the origin on the
			// image's top edge and row 2 on its bottom edge.
			Assert.Equal(-0.32f * ((int)a % 3), min.x, 3);
			Assert.Equal(-0.24f * (2 - (int)a / 3), min.y, 3);
		}
	}

	[Fact]
	public void DicedCellsFollowTheirScalesWhileUvsStepEvenly()
	{
		var diced = Find<GKObject>("diced");
		// Vertex x in hundredths gives cells 32 and 16 pixels wide, yet the uvs step evenly
		// through 0, 0.5 and 1. Every third vertex starts a row, which gives row heights of 24 and
		// 36.
		Assert.Equal(new[] { -48f, -16f, 0f }, diced.vertices.Take(3).Select(v => Mathf.Round(v.x * 100)));
		Assert.Equal(new[] { -60f, -36f, 0f }, diced.vertices.Where((v, i) => i % 3 == 0).Select(v => Mathf.Round(v.y * 100)));
		Assert.Equal(new[] { 0f, 0.5f, 1f }, diced.uvs.Take(3).Select(uv => uv.x));
		Assert.Equal(new[] { 1, 24 }, diced.triangles.Take(2));
	}

	[Fact]
	public void OpacityMaskRunsAreReadFromTheTopRow()
	{
		var o = new GameObject().AddComponent<GKObject>();
		o.opaque_data = new byte[] { 2, 3, 1, 2, 0, 0, 0, 0, 8, 0, 0, 0, 0, 0, 0, 0 };
		o.opaque_data_w = 8;
		o.opaque_data_h = 2;
		// Samples the centres of the eight columns at height r and writes o wherever PointOpaque
		// holds.
		Func<float, string> row = r => string.Concat(Enumerable.Range(0, 8).Select(x => o.PointOpaque((x + 0.5f) / 8, r) ? 'o' : '.'));
		Assert.Equal("..ooo.oo", row(0.25f));
		Assert.Equal("........", row(0.75f));
		Assert.False(o.PointOpaque(0.5f, 1f));
	}

	[Fact]
	public void SwipeBoxScrollsSnapsToTheNearestChildAndSpringsBackPastTheEnd()
	{
		var box = Find<Transform>("swipebox");
		// A slow 60-pixel drag (0.6 unit) settles on the nearest child at x = -1. From there a
		// fast 200-pixel drag would reach -3, but the box rests at -2.
		Run("drag 512 134 452 134 2", "wait 2");
		Assert.Equal(-1f, box.localPosition.x, 3);
		Run("drag 512 134 312 134 0.3", "wait 3");
		Assert.Equal(-2f, box.localPosition.x, 3);
	}

	[Fact]
	public void SwipeBoxOnAllSidesRestsOnAChild()
	{
		// When swiping on all sides, the same slow drag still rests at x = -1 and leaves y at 0.
		Find<GKSwipeBox>("swipebox").swipeSide = GKSwipeBox.SwipeSide.all;
		Run("drag 512 134 452 134 2", "wait 2");
		Assert.Equal(-1f, Find<Transform>("swipebox").localPosition.x, 3);
		Assert.Equal(0f, Find<Transform>("swipebox").localPosition.y, 3);
	}
}
