/*
 * Drives book pages through a Reader with scripted taps, drags and waits, then checks node
 * positions, rotations, visibility, dumps and probe counts to pin down how each kind of book
 * action behaves. Every test builds one page with id 10 and runs input steps in order, asserting
 * between runs, so each later run starts from the state the earlier ones left. Relation lists read
 * in threes: a target action id, the in-point it is entered by (Start, Off, Stop, On, In), and the
 * exit of the owning action that fires it. Ids in the 50s are probes whose fire counts come back
 * through Count.
 */
using System.Collections;
using System.IO;
using BookPlayer;
using BookPlayer.Actions;
using UnityEngine;
using Xunit;
using static BookMaker;
using static Reader;

// The book actions from the reader's input: a page of cats (2x2 quads) and actions, counters (probes) on their exits.
public class ActionTests
{
	/// <summary>
	/// Wraps the nodes and actions into page 10, the same id the tests later pass to
	/// Get&lt;Scene&gt;(10).
	/// </summary>
	static Reader Open(ArrayList nodes, params Hashtable[] actions) { return new Reader(Page(10, nodes, actions)); }

	[Fact]
	public void DragSnapsOntoItsTargetOrSlidesBack()
	{
		// Complete fires probe 50 and Abort fires probe 51, so each drop shows up as exactly one
		// of the two counts.
		var r = Open(L(Cat(12, 0, 0)), Act(20, "Drag", "autostart", true, "objects", L(12), "target_vector", new float[] { 6, 6, 0 }, "min_distance", 2f,
			"relations", Rel(50, "Start", "Complete", 51, "Start", "Abort")), Probe(50), Probe(51));
		// The first drop is expected to miss: cat 12 slides back to the origin and only Abort
		// fires.
		r.Run(Drag(0, 0, 6.9f, 6.6f), "wait 1");
		Near(new Vector3(0, 0, 0), At(12));
		Assert.Equal(1, Count(51));
		// Dropping at (6.6, 6.6) is expected to snap the cat onto the target (6, 6, 0) and fire
		// Complete once.
		r.Run(Drag(0, 0, 6.6f, 6.6f), "wait 1");
		Near(new Vector3(6, 6, 0), At(12));
		Assert.Equal(1, Count(50));
	}

	[Fact]
	public void DragPathKeepsTheNodeOnItsSpline()
	{
		// The second path's node lies off the origin: its points are local to it.
		var r = Open(L(Cat(12, -8, 0), T("id", 13, "name", "path", "components", T("spline", T("points", new float[] { 0, -8, 0, 5, -8, 0, 10, -8, 0 }))),
				Cat(14, 8, 0), T("id", 15, "name", "path2", "position", new float[] { 0, 8, 0 }, "components", T("spline", T("points", new float[] { 0, 0, 0, 5, 0, 0, 10, 0, 0 })))),
			Act(20, "DragPath", "autostart", true, "object", 13, "objects", L(12)), Act(21, "DragPath", "autostart", true, "object", 15, "objects", L(14)));
		// Path 13's points lie at y = -8 in a node at the origin; path2's points sit at y = 0, but
		// its node is placed at y = 8, so they lie at y = 8 in the world. Each drag ends 3 units
		// off its path (y -5 and 11), yet the cat is expected to keep its path's y and move along
		// x to about the finger's 6.
		r.Run(Drag(0, -8, 6, -5), "wait 1", Drag(0, 8, 6, 11), "wait 1");
		Assert.Equal(-8, At(12).y, 3);
		Assert.InRange(At(12).x, 4, 8);
		Assert.Equal(8, At(14).y, 3);
		Assert.InRange(At(14).x, 4, 8);
	}

	[Fact]
	public void SwipeFiresItsDirection()
	{
		var r = Open(L(), Act(20, "Swipe", "autostart", true, "relations", Rel(50, "Start", "Left", 51, "Start", "Up")), Probe(50), Probe(51));
		// The horizontal change of -12 (10 to -2) outweighs the vertical change of 1, so only Left
		// is expected to fire, and Up stays at zero.
		r.Run(Drag(10, 0, -2, 1, 0.1f), "wait 0.5");
		Assert.Equal(new[] { 1, 0 }, new[] { Count(50), Count(51) });
	}

	[Fact]
	public void ScreenTapSpawnsACopyAtTheFinger()
	{
		var r = Open(L(Cat(12, -8, 6)), Act(20, "ScreenTap", "autostart", true, "relations", Rel(21, "Return", "MouseDown")), Act(21, "Instantiate", "autostart", true, "object", 12));
		r.Run(Tap(4, -3), "wait 0.2");
		// Copies are expected on the scene's instantiatedChildren list, not beside the template.
		var copies = Get<Scene>(10).instantiatedChildren;
		Assert.Single(copies);
		Near(new Vector3(4, -3, 10), copies[0].transform.position);
	}

	[Fact]
	public void DraggedCopiesRunTheirOwnTransformAndTenStay()
	{
		var r = Open(L(Cat(12, -8, 6)), Act(20, "ScreenTap", "autostart", true, "relations", Rel(21, "Return", "MouseDown", 21, "Return", "MouseMove")), Act(21, "Instantiate", "autostart", true, "object", 12),
			Act(22, "Transform", "objects", L(12), "transform_type", "position", "target_vector", new float[] { 0, 8, 0 }, "time", 0.2f, "ease_type", "easeNone"));
		// Each MouseDown and MouseMove of the one-second sweep returns into Instantiate, yet
		// exactly ten copies are expected to remain.
		r.Run(Drag(-10, -6, 10, -6, 1), "wait 1");
		var copies = Get<Scene>(10).instantiatedChildren;
		Assert.Equal(10, copies.Count);
		// Action 22 lists only template 12 and no relation starts it, yet the tenth copy is
		// expected at 22's target (0, 8, 0) after a wait far longer than its 0.2 s.
		Near(new Vector3(0, 8, 0), copies[9].transform.position);
	}

	[Fact]
	public void InstantiateGroupSpawnsOneOfItsHiddenTemplates()
	{
		var r = Open(L(Cat(12, -8, 6), Cat(13, 8, 6)), Act(20, "ScreenTap", "autostart", true, "relations", Rel(21, "Return", "MouseDown")),
			Act(21, "InstantiateGroup", "autostart", true, "objects", L(12, 13), "unique", true));
		// Both templates are expected hidden before any tap; only spawned copies show.
		Assert.False(Get<Node>(12).Visible || Get<Node>(13).Visible);
		r.Run(Tap(0, -5), "wait 0.2");
		Assert.Contains(Get<Scene>(10).instantiatedChildren[0].name, new[] { "cat12", "cat13" });
	}

	[Fact]
	public void InfluenceSpinsAndMoves()
	{
		var r = Open(L(Cat(12, -8, 6), Cat(13, 8, 6), Cat(14, 0, -6), Cat(15, 8, -8)),
			Act(20, "Influence", "autostart", true, "object", 12, "influence_type", "spin", "max_velocity", 10f, "relations", Rel(30, "Start", "Update")),
			Act(30, "Transform", "objects", L(13), "transform_type", "rotation", "target_vector", new float[] { 0, 0, Mathf.PI }, "time", 1f, "ease_type", "easeNone"),
			Act(21, "Influence", "autostart", true, "object", 14, "influence_type", "move", "relations", Rel(31, "Start", "Update")),
			Act(31, "Transform", "objects", L(15), "transform_type", "position", "target_vector", new float[] { 0, 0, 0 }, "time", 0.5f, "ease_type", "easeNone"));
		// A 0.3 s drag starting just below cat 12 at (-8, 6) spins it; each Update of the spin
		// restarts Transform 30 on cat 13.
		r.Run(Drag(-8, 5.3f, -7.3f, 6.8f, 0.3f));
		// The spin is expected to leave cat 12 turned between 80 and 120 degrees about z.
		Assert.InRange(Get<Node>(12).transform.localEulerAngles.z, 80, 120);
		Assert.Equal(Get<Node>(12).transform.localEulerAngles.z, Get<Node>(13).localRotation.z, 1);
		// After the tap, cat 15 is expected where the finger landed, (1, -6, 0), not at action
		// 31's own target (0, 0, 0).
		r.Run(Tap(1, -6), "wait 1");
		Near(new Vector3(1, -6, 0), At(15));
	}

	[Fact]
	public void RotationsFromTheBookAndTransformTurnTheNode()
	{
		// Book rotations are in radians: PI / 4 shows as 45 degrees and PI / 2 as 90 degrees in
		// localEulerAngles.
		var r = Open(L(Cat(12, -8, 6).AddValues("rotation", new float[] { 0, 0, Mathf.PI / 4 }), Cat(13, 8, 6)), Tapped(20, Rel(21, "Start", "Complete", 22, "Start", "Complete")),
			Act(21, "Transform", "objects", L(12), "transform_type", "rotation", "target_vector", new float[] { 0, 0, Mathf.PI / 2 }, "time", 0.5f, "ease_type", "easeNone"),
			Act(22, "Transform", "objects", L(13), "transform_type", "rotation", "target_vector", new float[] { 0, 0, Mathf.PI / 2 }, "time", 0.5f, "ease_type", "easeOut", "ease_function", "Back"));
		Assert.Equal(45, Get<Node>(12).transform.localEulerAngles.z, 1);
		r.Run(Tap(-8, 6), "wait 1");
		Assert.Equal(90, Get<Node>(12).transform.localEulerAngles.z, 1);
		// An ease function the player does not know still turns the node to its target.
		Assert.Equal(90, Get<Node>(13).transform.localEulerAngles.z, 1);
	}

	[Fact]
	public void ThreeDPageRevealsItsNodesAndTurnsItsCameraAtTheirBookRotation()
	{
		// Node 11 is not in this page's list, yet it serves as the Camera action's object, just as
		// it carries a cameraComponent in CameraZoomsAndMoves.
		new Reader("3d", Page(10, L(Cat(12, 0, 0).AddValues("rotation", new float[] { 0, 0, Mathf.PI / 4 })),
			Act(20, "Camera", "autostart", true, "object", 11, "target_rotation", new float[] { Mathf.PI / 6, 0, 0 }, "time", 0.5f, "ease_type", "easeNone")).AddValues("type", "scene3d")).Run("wait 1");
		Near(new Vector3(0, 0, 45), Get<Node>(12).transform.localEulerAngles);
		// The book asks for PI / 6, which is 30 degrees about x. eulerAngles wraps negative angles
		// by adding 360, so the expected 330 is a turn of -30 degrees.
		Near(new Vector3(330, 0, 0), Player.instance.flipBook.cameraControl.targetRotation.eulerAngles);
	}

	[Fact]
	public void ColoringFillsWithTheSetColourAndPaintsWithTheBrush()
	{
		var r = Open(L(Cat(12, -8, 6), Cat(13, 8, 6), Cat(14, 0, -6)),
			Act(20, "Coloring", "autostart", true, "objects", L(13), "unique", true, "relations", Rel(50, "Start", "Changed")),
			Tapped(21, Rel(22, "Start", "Complete")), Act(22, "SetColor", "color", new Color32(255, 0, 0, 255)),
			Act(23, "Coloring", "autostart", true, "objects", L(14), "brush", true), Act(24, "SetBrush", "autostart", true, "radius", 30f, "hardness", 10f), Probe(50));
		// The first tap on cat 12 runs SetColor (red) through Tapped 21. The tap on cat 13 then
		// fills it, and the drag across cat 14 at (0, -6) paints with the brush set by SetBrush.
		r.Run(Tap(-8, 6), "wait 0.2", Tap(8, 6), "wait 0.5", Drag(-0.9f, -6, 0.9f, -6, 0.3f));
		Assert.Equal(1, Count(50));
		// Color32(255, 0, 0, 255) becomes Color(1, 0, 0, 1) in the material.
		Assert.Equal(new Color(1, 0, 0, 1), Get<Node>(13).meshComponent.MaterialsClone[0].color);
		var paint = (Texture2D)Get<Node>(14).meshComponent.MaterialsClone[0].GetTexture("_AnimationTex");
		// The painted texture is expected to hold both red brush pixels and white pixels left
		// untouched by the 30-radius brush.
		Assert.Contains(new Color32(255, 0, 0, 255), paint.GetPixels32());
		Assert.Contains(new Color32(255, 255, 255, 255), paint.GetPixels32());
	}

	[Fact]
	public void CameraZonePansInsideItsBounds()
	{
		var r = Open(L(T("id", 12, "name", "zone", "scale", new float[] { 6, 6, 1 }, "components", T("tapzone", T()))), Act(20, "CameraZone", "autostart", true, "object", 12));
		var camera = Get<Scene>(10).sceneCamera.transform;
		// The camera moves against the finger: a drag of (+5, +3) takes it from the origin to (-5,
		// -3), keeping z at -10.
		r.Run(Drag(0, 0, 5, 3), "wait 0.2");
		Near(new Vector3(-5, -3, -10), camera.position);
		// A 30-unit drag would take the camera x to -35; the zone's bounds are expected to stop it
		// at -10.5.
		r.Run(Drag(0, 0, 30, 0), "wait 0.2");
		Assert.Equal(-10.5f, camera.position.x, 1);
	}

	[Fact]
	public void TransformLoopsPingPongWithItsEase()
	{
		// The cat's y runs from 6 to 0 over 1 s, then back again (ping_pong). Reverse fires at the
		// first turn and Repeat at the end of the full loop.
		var r = Open(L(Cat(12, -8, 6)), Tapped(20, Rel(21, "Start", "Complete")), Act(21, "Transform", "objects", L(12), "transform_type", "position", "target_vector", new float[] { -8, 0, 0 },
			"time", 1f, "loop", true, "ping_pong", true, "ease_type", "easeIn", "ease_function", "Power1", "relations", Rel(50, "Start", "Reverse", 51, "Start", "Repeat")), Probe(50), Probe(51));
		r.Run(Tap(-8, 6), "wait 0.25");
		// A linear move would reach 4.5 after 0.25 s (6 - 6 × 0.25). The range 5.4 to 5.9 only
		// fits an ease that starts slowly; t squared gives 6 - 6 × 0.0625 = 5.625.
		Assert.InRange(At(12).y, 5.4f, 5.9f);
		r.Run("wait 1");
		// At 1.25 s only the turn at 1 s has passed; the second check at 2.25 s includes the end
		// of the loop at 2 s.
		Assert.Equal(new[] { 1, 0 }, new[] { Count(50), Count(51) });
		r.Run("wait 1");
		Assert.Equal(new[] { 1, 1 }, new[] { Count(50), Count(51) });
	}

	[Fact]
	public void CameraZoomsAndMoves()
	{
		var r = Open(L(), Act(20, "Camera", "autostart", true, "object", 11, "target_zoom", 2f, "target_vector", new float[] { 1, 1, -10 }, "time", 0.5f, "ease_type", "easeNone"));
		r.Run("wait 0.5");
		Assert.Equal(2, Get<Node>(11).cameraComponent.Zoom);
		Near(new Vector3(1, 1, -10), At(11));
	}

	[Fact]
	public void HideShowFadesOut()
	{
		// Action 21 fades cat 12 out over 0.5 s; action 22 toggles cat 13 with no time given.
		var r = Open(L(Cat(12, -8, 6), Cat(13, 8, 6)), Tapped(20, Rel(21, "Start", "Complete")), Act(21, "HideShow", "objects", L(12), "action_type", "hide", "time", 0.5f),
			Act(22, "HideShow", "autostart", true, "objects", L(13), "action_type", "hideAndShow"));
		// An instant toggle at the page's start hides the visible cat and keeps it hidden.
		r.Run("wait 0.3");
		Assert.False(Get<Node>(13).Visible);
		r.Run(Tap(-8, 6), "wait 0.25");
		// Halfway through the 0.5 s fade, the opacity is expected strictly between 0.1 and 0.9.
		Assert.InRange(Get<Node>(12).Opacity, 0.1f, 0.9f);
		r.Run("wait 0.5");
		Assert.False(Get<Node>(12).Visible);
		// Once hidden, cat 12's texture entry is expected to be gone from the dump.
		Assert.DoesNotContain("cat12 [texture", r.Dump());
	}

	[Fact]
	public void TimerSequenceCounterAndCondition()
	{
		// Tap, then Timer (0.5 s), then the Sequence. Step one fires probe 50; step two runs
		// Counter 23, whose Complete runs a Condition that tests counter 23 against 1.
		var r = Open(L(Cat(12, -8, 6)), Tapped(20, Rel(21, "Start", "Complete")),
			Act(21, "Timer", "time", 0.5f, "relations", Rel(22, "Start", "Complete")),
			Act(22, "Sequence", "relations", Rel(50, "Start", "Step", 23, "Start", "Step")),
			Act(23, "Counter", "relations", Rel(24, "Start", "Complete")),
			Act(24, "Condition", "counter", 23, "int_value", 1, "relations", Rel(51, "Start", "Equal")), Probe(50), Probe(51));
		r.Run(Tap(-8, 6), "wait 0.3");
		// At 0.3 s the 0.5 s timer has not finished, so the sequence has not stepped yet.
		Assert.Equal(0, Count(50));
		r.Run("wait 0.5", Tap(-8, 6), "wait 1");
		// The second tap's timer steps the sequence on to the counter. The counter reaches 1, so
		// Condition takes Equal and probe 51 fires once.
		Assert.Equal(new[] { 1, 1, 1 }, new[] { Count(50), Count(23), Count(51) });
	}

	[Fact]
	public void SenderDispatcherTunnelComponentAndGroup()
	{
		// One tap takes two routes. Sender 21, then Dispatcher 22's Out, then Tunnel 23 reaches
		// probe 50. Component 30, then ComponentIn 31, Group 32 and ComponentOut 33, ends at the
		// component's Complete and probe 51.
		var r = Open(L(Cat(12, -8, 6)), Tapped(20, Rel(21, "Start", "Complete", 30, "Start", "Complete")),
			Act(21, "Sender", "dispatcher", 22), Act(22, "Dispatcher", "autostart", true, "relations", Rel(23, "Start", "Out")),
			Act(23, "Tunnel", "relations", Rel(50, "Start", "Complete")),
			Act(30, "Component", "relations", Rel(51, "Start", "Complete"), "actions", L(Act(31, "ComponentIn", "relations", Rel(32, "Start", "Start")),
				Act(32, "Group", "relations", Rel(33, "Start", "Start")), Act(33, "ComponentOut"))), Probe(50), Probe(51));
		r.Run(Tap(-8, 6), "wait 0.2");
		Assert.Equal(new[] { 1, 1 }, new[] { Count(50), Count(51) });
	}

	[Fact]
	public void CheckDirectionTellsTheMoveSinceItsLastStart()
	{
		var r = Open(L(Cat(12, -8, 6)), Act(20, "Group", "autostart", true, "actions", L(Act(21, "CheckDirection", "autostart", true, "object", 12,
			"relations", Rel(50, "Start", "Right", 51, "Start", "Down", 52, "Start", "None")))), Tapped(22, Rel(21, "Start", "Complete")), Probe(50), Probe(51), Probe(52));
		// Moving the cat by (+0.5, -0.5) before the first tap gives CheckDirection a move that is
		// both right and down. The taps at (-7.5, 5.5) follow the moved cat.
		Get<Node>(12).transform.position += new Vector3(0.5f, -0.5f, 0);
		// The second tap restarts CheckDirection with no move in between, so it takes None. Each
		// probe is expected to fire once.
		r.Run(Tap(-7.5f, 5.5f), "wait 0.2", Tap(-7.5f, 5.5f), "wait 0.2");
		Assert.Equal(new[] { 1, 1, 1 }, new[] { Count(50), Count(51), Count(52) });
	}

	[Fact]
	public void TriggerFiresWhenADraggedNodeEntersAndSetParentMovesANode()
	{
		var r = Open(L(Cat(12, -8, 6), Cat(14, 0, -6), Cat(15, 8, -6)),
			Act(20, "Trigger", "autostart", true, "object", 14, "objects", L(15), "relations", Rel(50, "Start", "Enter")),
			Act(21, "Drag", "autostart", true, "objects", L(15), "target_vector", new float[] { 0, 0, 0 }),
			Tapped(22, Rel(23, "Start", "Complete")), Act(23, "SetParent", "object", 12, "object2", 14), Probe(50));
		// Dragging cat 15 from (8, -6) to (0.5, -6) brings it onto cat 14 at (0, -6), which fires
		// Enter. The later tap on cat 12 reparents it under cat 14.
		r.Run(Drag(8, -6, 0.5f, -6), "wait 0.5", Tap(-8, 6), "wait 0.2");
		Assert.Equal(1, Count(50));
		// Nodes are named from their cat ids, so the new parent is expected to be named "cat14".
		Assert.Equal("cat14", Get<Node>(12).transform.parent.name);
	}

	[Fact]
	public void AudioFollowsItsTagAndVolume()
	{
		// The SETTINGS button at (8, 6) carries the tag narration, which the looping Audio 20
		// follows.
		var r = Open(L(Button(13, "SETTINGS", 8, 6, "tags", L("narration")), Cat(12, -8, 6)), Act(20, "Audio", "autostart", true, "loop", true, "tag", "narration", "audio", T("key", "meow")),
			Act(21, "Volume", "autostart", true, "action", 20, "volume", 0.5f, "time", 0.1f),
			Act(22, "TapTween", "autostart", true, "objects", L(12), "audio", T("key", "meow")), Act(23, "Audio", "autostart", true, "global", true, "audio", T("key", "meow")));
		Assert.Contains("audio [playing meow]", r.Dump());
		// Volume 21 is expected to set action 20's volume to its 0.5 within its 0.1 s.
		Assert.Equal(0.5f, Get<AudioAction>(20).Volume);
		// Tapping the tagged button stops the narration.
		r.Run(Tap(8, 6), "wait 0.1");
		Assert.DoesNotContain("playing meow", r.Dump());
		// The global meow has ended; the cat's tap still has its meow.
		r.Run("wait 1", Tap(-8, 6), "wait 0.1");
		Assert.Contains("playing meow", r.Dump());
		// A second tap on the button brings the looping narration back.
		r.Run(Tap(8, 6), "wait 0.1");
		Assert.Contains("audio [playing meow]", r.Dump());
	}

	[Fact]
	public void ScreenshotWritesItsJpg()
	{
		var r = Open(L(), Act(20, "TakeScreenShot", "autostart", true, "relations", Rel(50, "Start", "Complete")), Probe(50));
		Assert.Equal(1, Count(50));
		// A JPEG file starts with the bytes FF D8; the range [..2] takes just those two.
		Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(Path.Combine(Application.temporaryCachePath, "screenshot.jpg"))[..2]);
	}

	[Fact]
	public void ToolTipShowsForItsTime()
	{
		var r = Open(L(Cat(12, -8, 6)), Tapped(20, Rel(21, "Start", "Complete")), Act(21, "ToolTip", "text", "Hello", "time", 1f, "font", "Arial", "position", "top"));
		r.Run(Tap(-8, 6), "wait 0.5");
		Assert.Contains("[text \"Hello\"]", r.Dump());
		// The hint shows for 1 s, so 2 s after the tap it is expected gone.
		r.Run("wait 1.5");
		Assert.DoesNotContain("[text \"Hello\"]", r.Dump());
	}

	[Fact]
	public void BottomToolTipLiesOnTheScreen()
	{
		var r = Open(L(Cat(12, -8, 6)), Tapped(20, Rel(21, "Start", "Complete")), Act(21, "ToolTip", "text", "Hello", "time", 5f, "position", "bottom", "width", 40f, "height", 10f));
		r.Run(Tap(-8, 6), "wait 1");
		var corners = new Vector3[4];
		((RectTransform)Start.Host.Find("Hint").transform).GetWorldCorners(corners);
		// These bounds assume a 1024 by 768 screen. The hint is centred at x 512, narrower than
		// the screen, and lies between y 0 and 768.
		Assert.Equal(512, (corners[0].x + corners[2].x) / 2, 0);
		Assert.InRange(corners[2].x - corners[0].x, 1, 1024);
		Assert.InRange(corners[0].y, 0, corners[1].y);
		Assert.InRange(corners[1].y, 0, 768);
	}

	[Fact]
	public void UITextStateTellsTheTextExpanded()
	{
		var text = T("id", 12, "name", "text", "components", T("ui_text", T("content", "Once", "font", "Arial", "font_size", 20, "size", new float[] { 200, 60 }, "expand_speed", 0.2f)),
			"nodes", L(T("id", 13, "name", "expand", "position", new float[] { 4, 0, -1 }, "components", T("button", T("ui_type", "UI_TEXT_EXPAND", "normal", Look("cat"))))));
		// A second text with a font the player does not have: the page still opens.
		var other = T("id", 14, "name", "other", "position", new float[] { 0, 8, 0 }, "components", T("ui_text", T("content", "Twice", "font", "NoSuchFont", "font_size", 20, "size", new float[] { 200, 60 })));
		var r = Open(L(text, other), Act(20, "UITextState", "autostart", true, "object", 12, "relations", Rel(50, "Start", "Expanded", 51, "Start", "Complete")), Probe(50), Probe(51));
		// Tap(4, 0) hits the expand button, placed at (4, 0, -1) under the text node, so Expanded
		// and Complete each fire once.
		r.Run(Tap(4, 0), "wait 1");
		Assert.Equal(new[] { 1, 1 }, new[] { Count(50), Count(51) });
	}

	[Fact]
	public void TimelinePlaysAndItsControlsPauseAndStop()
	{
		// PlayButton and PauseButton share x -10, so two taps at (-10, -12) first play, then
		// pause. StopButton lies at x -6.
		var controls = T("id", 40, "name", "controls", "timeline_controls", true, "position", new float[] { 0, -12, 0 }, "nodes", L(
			T("id", 41, "name", "PlayButton", "position", new float[] { -10, 0, 0 }, "components", T("mesh", Look("cat"))),
			T("id", 42, "name", "PauseButton", "position", new float[] { -10, 0, 0 }, "components", T("mesh", Look("cat"))),
			T("id", 43, "name", "StopButton", "position", new float[] { -6, 0, 0 }, "components", T("mesh", Look("cat"))),
			T("id", 44, "name", "ProgressBar", "points", L(new float[] { 0, 0, 0 }, new float[] { 10, 0, 0 })),
			T("id", 45, "name", "ProgressStateMask", "nodes", L(T("id", 46, "name", "ProgressButton", "components", T("mesh", Look("cat")))))));
		// Node 12's x runs from -8 at 0 s to 0 at 2 s with no ease, so after 1 s of play it stands
		// at -4.
		var anim = T("id", 16, "name", "anim", "components", T("timeline", T("timeline", T(12, T("position.x", L(L("Power0.easeNone", 0, -8), L("Power0.easeNone", 2, 0))),
			99, T("position.x", L(L("Power0.easeNone", 0, 0), L("Power0.easeNone", 2, 1)))))));
		var r = Open(L(Cat(12, -8, 6), anim, controls), Act(20, "TimeLinePlayer", "autostart", true, "object", 16),
			Act(21, "TimeLine", "object", 16, "relations", Rel(50, "Start", "Complete")), Tapped(22, Rel(21, "Start", "Complete")), Probe(50));
		// The pause after 1 s holds cat 12 at -4 through the second wait.
		r.Run(Tap(-10, -12), "wait 1", Tap(-10, -12), "wait 1");
		Assert.Equal(-4, At(12).x, 0);
		// Halfway through the timeline, the progress button is expected halfway along the 0-to-10
		// bar, at x 5.
		Assert.Equal(5, At(46).x, 0);
		r.Run(Tap(-6, -12), "wait 0.2");
		// Stop is expected to take the progress button back to the bar's start, x 0.
		Assert.Equal(0, At(46).x, 3);
		// Cat 12 stays at x -4 after the stop, so the tap at (-4, 6) hits it. The 2 s timeline
		// then completes within the 2.5 s wait.
		r.Run(Tap(-4, 6), "wait 2.5");
		Assert.Equal(1, Count(50));
	}

	[Fact]
	public void SendMessageReachesAReceiver()
	{
		var r = Open(L(Cat(12, -8, 6)), Tapped(20, Rel(21, "Start", "Complete")), Act(21, "SendMessage", "method", "CallMethod", "argument", "hello"),
			Act(22, "ReceiverMessage", "autostart", true, "method", "hello", "relations", Rel(50, "Start", "Complete")), Probe(50));
		r.Run(Tap(-8, 6), "wait 0.2");
		Assert.Equal(1, Count(50));
	}

	[Fact]
	public void RandomRunsOneOfItsRelationsAndUrlOpens()
	{
		int opened = 0;
		// Only openings of the book's own url count toward the total.
		System.Action<string> onUrl = url => opened += url == "http://127.0.0.1/book" ? 1 : 0;
		Application.urlOpened += onUrl;
		var r = Open(L(Cat(12, -8, 6)), Tapped(20, Rel(21, "Start", "Complete")), Act(21, "Random", "relations", Rel(50, "Start", "Pick", 51, "Start", "Pick", 22, "Start", "Pick")),
			Act(22, "Url", "url", "http://127.0.0.1/book"), Probe(50), Probe(51));
		for (int i = 0; i < 9; i++) r.Run(Tap(-8, 6), "wait 0.5");
		// Application.urlOpened is a static event; the handler is removed before the asserts so
		// later tests do not call it.
		Application.urlOpened -= onUrl;
		// Each of the nine taps is expected to follow exactly one of the three Pick relations, and
		// each relation is expected to be chosen at least once.
		Assert.Equal(9, Count(50) + Count(51) + opened);
		Assert.True(Count(50) > 0 && Count(51) > 0 && opened > 0);
	}

	[Fact]
	public void ParticlesPlayForTheirTime()
	{
		var sparks = T("id", 14, "name", "sparks", "components", T("particles", Look("cat").AddValues("rate", 20f, "count", 50, "life_time", new float[] { 1, 1 },
			"emitter_type", "point", "life_color", L(new Color32(255, 255, 255, 255), new Color32(255, 255, 255, 255)))));
		var r = Open(L(Cat(12, -8, 6), sparks), Tapped(20, Rel(21, "Start", "Complete")), Act(21, "Particle", "object", 14, "time", 1f, "relations", Rel(50, "Start", "Complete")), Probe(50));
		var system = Get<Node>(14).GetComponent<ParticleSystem>();
		r.Run(Tap(-8, 6), "wait 0.5");
		// Half a second into the 1 s particle action, the system is expected to be playing with
		// live particles.
		Assert.True(system.isPlaying && system.particleCount > 0);
		r.Run("wait 0.6");
		// By 1.1 s the action's 1 s has run out; the system has stopped and Complete has fired
		// once.
		Assert.False(system.isPlaying);
		Assert.Equal(1, Count(50));
	}

	[Fact]
	public void ScenarioPlaysItsStepsInTurn()
	{
		// The Scenario runs its steps one after another: a 0.5 s move, then a 0.5 s timer (probe
		// 50), then Counter 32. Its Complete fires probe 52.
		var r = Open(L(Cat(12, -8, 6), Cat(13, 8, 6)), Tapped(20, Rel(21, "Start", "Complete")),
			Act(21, "Scenario", "relations", Rel(52, "Start", "Complete"), "actions", L(
				Act(30, "Transform", "objects", L(13), "transform_type", "position", "target_vector", new float[] { 8, 0, 0 }, "time", 0.5f, "ease_type", "easeNone"),
				Act(31, "Timer", "time", 0.5f, "relations", Rel(50, "Start", "Complete")), Act(32, "Counter"))), Probe(50), Probe(52));
		r.Run(Tap(-8, 6), "wait 0.4");
		Assert.Equal(0, Count(50));
		r.Run("wait 0.4");
		Near(new Vector3(8, 0, 0), At(13));
		// At 0.8 s the move has finished, but the timer is only 0.3 s in, so probe 50 is still at
		// zero.
		Assert.Equal(0, Count(50));
		r.Run("wait 0.5");
		Assert.Equal(new[] { 1, 1, 1 }, new[] { Count(50), Count(32), Count(52) });
	}

	[Fact]
	public void MoveFollowsTheSplineToItsEnd()
	{
		// The path node sits at (0, 8, 0), so its points lie at (-10, 8), (0, 10) and (10, 8) in
		// the world.
		var path = T("id", 13, "name", "path", "position", new float[] { 0, 8, 0 }, "components", T("spline", T("points", new float[] { -10, 0, 0, 0, 2, 0, 10, 0, 0 })));
		var r = Open(L(Cat(12, -8, 6), path, Cat(14, 8, -6)), Tapped(20, Rel(21, "Start", "Complete")),
			Act(21, "Move", "object", 13, "objects", L(14), "time", 1f, "relations", Rel(50, "Start", "Complete")), Probe(50));
		r.Run(Tap(-8, 6), "wait 0.5");
		// Halfway through the 1 s move, cat 14 is expected near the curve's top, between y 9 and
		// 10.1.
		Assert.InRange(At(14).y, 9f, 10.1f);
		r.Run("wait 0.7");
		Near(new Vector3(10, 8, 0), At(14));
		Assert.Equal(1, Count(50));
	}

	[Fact]
	public void ResetSceneRestoresThePage()
	{
		// The Transform moves cat 13 from (8, 6) to (8, 0). Tapping it there runs ResetScene
		// through TapTween 22, which is expected to put it back at (8, 6, 0).
		var r = Open(L(Cat(12, -8, 6), Cat(13, 8, 6)), Tapped(20, Rel(21, "Start", "Complete")),
			Act(21, "Transform", "objects", L(13), "transform_type", "position", "target_vector", new float[] { 8, 0, 0 }, "time", 0.2f, "ease_type", "easeNone"),
			Act(22, "TapTween", "autostart", true, "objects", L(13), "relations", Rel(23, "Start", "Complete")), Act(23, "ResetScene"));
		r.Run(Tap(-8, 6), "wait 0.5");
		Near(new Vector3(8, 0, 0), At(13));
		r.Run(Tap(8, 0), "wait 2");
		Near(new Vector3(8, 6, 0), At(13));
	}

	// The rules the jobs rest on.

	[Fact]
	public void RelationsStartStopAndEnterByTheirInPoints()
	{
		// One tap enters four actions by four in-points. Off and Stop halt the two autostarted 5 s
		// timers, so probes 50 and 53 never fire. On runs the tunnel (probe 51). In runs the
		// sender, which reaches Dispatcher 25 (probe 52).
		var r = Open(L(Cat(12, -8, 6)), Tapped(20, Rel(21, "Off", "Complete", 24, "Stop", "Complete", 22, "On", "Complete", 23, "In", "Complete")),
			Act(21, "Timer", "autostart", true, "time", 5f, "relations", Rel(50, "Start", "Complete")), Act(24, "Timer", "autostart", true, "time", 5f, "relations", Rel(53, "Start", "Complete")),
			Act(22, "Tunnel", "relations", Rel(51, "Start", "Complete")), Act(23, "Sender", "dispatcher", 25), Act(25, "Dispatcher", "autostart", true, "relations", Rel(52, "Start", "Out")),
			Probe(50), Probe(51), Probe(52), Probe(53));
		r.Run(Tap(-8, 6), "wait 5");
		Assert.Equal(new[] { 0, 0, 1, 1 }, new[] { Count(50), Count(53), Count(51), Count(52) });
	}

	[Fact]
	public void ConditionComparesACounterLessEqualGreater()
	{
		// The condition is listed before the counter, so each tap compares the counter's value
		// from before that tap with 1. The values 0, 1 and 2 give Less, then Equal, then Greater.
		// Not_Equal fires on the first and the third.
		var r = Open(L(Cat(12, -8, 6)), Tapped(20, Rel(21, "Start", "Complete", 22, "Start", "Complete")), Act(21, "Condition", "counter", 22, "int_value", 1,
			"relations", Rel(50, "Start", "Less", 51, "Start", "Equal", 52, "Start", "Greater", 53, "Start", "Not_Equal")), Act(22, "Counter"), Probe(50), Probe(51), Probe(52), Probe(53));
		for (int i = 0; i < 3; i++) r.Run(Tap(-8, 6), "wait 0.5");
		Assert.Equal(new[] { 1, 1, 1, 2 }, new[] { Count(50), Count(51), Count(52), Count(53) });
	}

	[Fact]
	public void SequenceRunsItsStepsInOrderAndLoops()
	{
		var r = Open(L(Cat(12, -8, 6)), Tapped(20, Rel(21, "Start", "Complete")), Act(21, "Sequence", "loop", true, "relations", Rel(50, "Start", "Step", 51, "Start", "Step", 52, "Start", "Step")),
			Probe(50), Probe(51), Probe(52));
		var counts = new int[4];
		for (int i = 0; i < 4; i++)
		{
			r.Run(Tap(-8, 6), "wait 0.5");
			// Packs the three probe counts into one number, hundreds for 50, tens for 51, units
			// for 52. The looping sequence then reads 100, 110, 111, 211: after the third step it
			// wraps back to 50.
			counts[i] = Count(50) * 100 + Count(51) * 10 + Count(52);
		}
		Assert.Equal(new[] { 100, 110, 111, 211 }, counts);
	}
}
