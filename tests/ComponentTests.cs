/*
 * Each case builds a page from BookMaker tables and Reader helpers, hands it to a Reader, drives
 * it with tap and wait lines, and then checks either the Reader's text dump or a node fetched by
 * id. Frame, opacity and highlight values are sampled after fixed waits, so each expected sequence
 * follows from simulated time alone. The two flip-book cases share the static Flip table.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BookPlayer;
using UnityEngine;
using Xunit;
using static BookMaker;
using static Reader;

// The book components: a flip-book stepped and played by Animate, the read-along highlight, a glow, a mask.
public class ComponentTests
{
	/// <summary>
	/// Node 14 cycles four looks, and the dump numbers frames from 1, so frame 1 is cat and frame 4
	/// is back.
	/// </summary>
	static readonly Hashtable Flip = T("id", 14, "name", "flip", "position", new float[] { 0, -6, 0 }, "components", T("frame_animation", Look("cat", "red", "blue", "back")));

	/// <summary>
	/// Returns the first dump line that mentions flip, trimmed, so the flip node must be the only
	/// such line.
	/// </summary>
	static string Frame(Reader r) { return r.Dump().Split('\n').First(l => l.Contains("flip")).Trim(); }

	[Fact]
	public void AnimateStepsAFlipBookBackAndForth()
	{
		// Each tap on the cat at (-8,6) runs action 20, whose Start-to-Complete relation starts
		// Animate 21 on node 14.
		var r = new Reader(Page(10, L(Cat(12, -8, 6), Flip), Tapped(20, Rel(21, "Start", "Complete")),
			Act(21, "Animate", "object", 14, "sequence", true, "loop", true, "pingpong", true)));
		var frames = new List<string>();
		for (int i = 0; i < 7; i++) frames.Add(Frame(r.Run(Tap(-8, 6), "wait 0.3")));
		// With sequence, loop and pingpong set, each run moves one frame and turns at the ends:
		// from 1 it climbs 2, 3, 4, then falls 3, 2, 1 and climbs to 2 again, and the textures
		// follow Flip's look order.
		Assert.Equal(new[] { "red", "blue", "back", "blue", "red", "cat", "red" }.Select((t, i) => "flip [frame " + new[] { 2, 3, 4, 3, 2, 1, 2 }[i] + "/4] [texture " + t + "]"), frames);
	}

	[Fact]
	public void AnimatePlaysAndLoops()
	{
		var r = new Reader(Page(10, L(Cat(12, -8, 6), Flip), Tapped(20, Rel(21, "Start", "Complete")),
			Act(21, "Animate", "object", 14, "time", 0.2f, "loop", true, "interval", 0.2f)));
		r.Run(Tap(-8, 6));
		var frames = new List<int>();
		for (int i = 0; i < 12; i++)
		{
			r.Run("wait 0.1");
			// CurrentFrame counts from 0, so adding 1 matches the dump's numbering; twelve samples
			// 0.1 s apart cover 1.2 s.
			frames.Add(Get<Node>(14).frameAnimationComponent.CurrentFrame + 1);
		}
		Assert.Equal(new[] { 1, 2, 3, 4 }, frames.Distinct().OrderBy(f => f));
		// A 1 sampled after the last 4 shows that the animation wrapped back to its first frame
		// rather than stopping.
		Assert.True(frames.IndexOf(4) < frames.LastIndexOf(1), string.Join(",", frames));
	}

	[Fact]
	public void GlowPulsesItsMesh()
	{
		var glow = T("id", 14, "name", "glow", "components", T("glow_mesh", T("width", 4f, "height", 4f)));
		// Opacity runs from 0 to 1 and size from 1 to 2 over one linear second, back and forth, so
		// samples every 0.25 s for 2 s reach both ends.
		var r = new Reader(Page(10, L(glow), Act(20, "Glow", "autostart", true, "object", 14, "time", 1f, "opacity", new float[] { 0, 1 }, "size", new float[] { 1, 2 },
			"loop", true, "ping_pong", true, "ease_type", "easeNone")));
		var material = Get<Node>(14).meshComponent.MaterialsClone[0];
		Assert.Equal("BookPlayer/Glow", material.shader.name);
		var opacities = new List<float>();
		for (int i = 0; i < 8; i++)
		{
			r.Run("wait 0.25");
			opacities.Add(material.GetFloat("_Opacity"));
		}
		Assert.True(opacities.Max() > 0.8f && opacities.Min() < 0.2f, string.Join(",", opacities));
		// Both values follow one progress, so size stays at 1 plus opacity: an opacity of 0.4
		// gives a size of 1.4.
		Assert.Equal(1 + material.GetFloat("_Opacity"), material.GetFloat("_Size"), 3);
		Assert.Contains("glow [glow ", r.Dump());
	}

	[Fact]
	public void MaskClipsTheClippingNodesUnderIt()
	{
		// The 2 by 2 mask starts at (0,6); only the child flagged clipping should take it, and the
		// other child is the comparison.
		var mask = T("id", 14, "name", "mask", "position", new float[] { 0, 6, 0 }, "components", T("mask", T("width", 2f, "height", 2f)), "nodes", L(
			T("id", 15, "name", "clipped", "position", new float[] { 1, 0, 0 }, "components", T("mesh", Look("cat").AddValues("clipping", true))),
			T("id", 16, "name", "whole", "position", new float[] { -1, 0, 0 }, "components", T("mesh", Look("cat")))));
		var r = new Reader(Page(10, L(mask), Act(20, "Transform", "autostart", true, "objects", L(14), "transform_type", "position", "target_vector", new float[] { 3, 6, 0 },
			"time", 0.5f, "ease_type", "easeNone")));
		// The bounds are the Transform target (3,6) plus and minus half of 2: x runs from 2 to 4
		// and y from 5 to 7.
		Assert.Contains("clipped [texture cat] [mask 2,5 to 4,7]", r.Dump());
		// The newline right after the texture shows that the unflagged child carries no mask tag.
		Assert.Contains("whole [texture cat]\n", r.Dump());
	}

	[Fact]
	public void KaraokeHighlightsTheWordsWhileTheNarrationPlays()
	{
		// line2 has word starts at 0, 0.15 and 0.3 s plus the meow audio; a 4 s Timer starts
		// Karaoke 21 on it, and Karaoke 21 starts Probe 50 when it completes.
		var page = T("id", 10, "name", "read", "type", "read_page", "text", "cat", "karaoke", "red", "active", "blue",
			"nodes", L(T("id", 12, "name", "line1", "components", T("karaoke", T("words", new float[] { 0 }))),
				T("id", 13, "name", "line2", "components", T("karaoke", T("words", new float[] { 0, 0.15f, 0.3f }), "audio", T("key", "meow")))),
			"actions", L(Act(20, "Timer", "autostart", true, "time", 4f, "relations", Rel(21, "Start", "Complete")),
				Act(21, "Karaoke", "object", 13, "tag", "narration", "relations", Rel(50, "Start", "Complete")), Probe(50)));
		var r = new Reader("3d", page);
		var words = new List<string>();
		// Polls in 0.05 s steps, at most 120 of them (6 s), and stops once the probe has fired.
		for (int i = 0; i < 120 && Count(50) == 0; i++) words.Add(r.Run("wait 0.05").Dump().Split('\n').First(l => l.Contains("line2")).Trim());
		// While meow plays, the highlight on line2 must go 1, 2, 3 in order; Distinct keeps first
		// appearances, so a skipped or reordered word changes the sequence.
		Assert.Equal(new[] { "karaoke 2 word 1", "karaoke 2 word 2", "karaoke 2 word 3" }, words.Where(l => l.Contains("playing meow") && l.Contains("word")).Select(l => Regex.Match(l, "karaoke 2 word .").Value).Distinct());
		Assert.Equal(1, Count(50));
		// After completion the line shows no word highlight.
		Assert.Equal("line2 [karaoke 2]", r.Dump().Split('\n').First(l => l.Contains("line2")).Trim());
		// The same read page in a 2D book (no flip book) loads and reads along too.
		new Reader(page).Run("wait 6");
		Assert.Equal(1, Count(50));
	}

	[Fact]
	public void PanelButtonOpensItsLinkedPanel()
	{
		// Panel 13 does not move; panel 14 slides up 5 and links back to 13.
		new Reader(Page(10, L(Button(13, "PANEL", -8, 0, "linked_panels", L(14)), Button(14, "PANEL", 8, 0, "movement", new float[] { 0, 5 }, "linked_panels", L(13))))).Run(Tap(-8, 0), "wait 1");
		// Panel 14 starts at (8,0), and its movement of (0,5) brings it to (8,5) within the second
		// waited.
		Near(new Vector3(8, 5, 0), At(14));
	}
}
