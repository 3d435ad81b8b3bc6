/*
 * Opens each popup kind (match game, jigsaw, maze, pipe, purchase, custom) from a tapped cat and
 * checks which probes its end reaches. Every test goes through Open, which builds page 10 with the
 * popup scene and any extra files, taps the cat and waits. The popup is then steered with Reader's
 * host lines and read back through Player.instance, the dump text and the counters.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BookPlayer;
using UnityEngine;
using Xunit;
using static BookMaker;
using static Reader;

// The popups: each opens from the Popup action of a tapped cat, is played to its end, and completes (probe 51) or closes
// (probe 50); the HUD's popup button is then marked passed.
public class PopupTests
{
	/// <summary>
	/// Cat 12's TapTween 20 starts Popup action 21, whose Close starts probe 50 and whose Complete
	/// starts probe 51, so the two counts tell how the popup ended.
	/// </summary>
	static Reader Open(Hashtable popup, Dictionary<string, byte[]> files = null)
	{
		var r = new Reader(files, Page(10, L(Cat(12, -8, 6)), Tapped(20, Rel(21, "Start", "Complete")),
			Act(21, "Popup", "scene", 30, "relations", Rel(50, "Start", "Close", 51, "Start", "Complete")), Probe(50), Probe(51)), popup);
		return r.Run(Tap(-8, 6), "wait 2");
	}

	static bool Passed(Reader r) { return r.Dump().Contains("      Passed"); }

	/// <summary>
	/// The first dump line names the scene on show, e.g. Player [page 1/1 page10 (Scene2D)] once
	/// the popup is gone.
	/// </summary>
	static string Shown(Reader r) { return r.Dump().Split('\n')[0]; }

	// The match game with a red and a blue pair, red winning (or both).
	static Reader MatchGame(bool blueWins)
	{
		var r = Open(Popup(30, "match_game", L(), L(), "columns", 2, "rows", 2, "card_width", 200f, "card_height", 200f, "padding", 20, "card_backside", "back",
			"cards", L(T("image", "red", "winning", true), T("image", "blue", "winning", blueWins))));
		Assert.Equal(4, Enumerable.Range(0, 4).Count(i => Face(r, i) == "back"));
		return r;
	}

	/// <summary>
	/// Takes the first dump line with "card N " (the trailing space keeps card 1 from matching card
	/// 10) and returns its last word without the bracket, so a line ending back] gives back.
	/// </summary>
	static string Face(Reader r, int card) { var line = r.Dump().Split('\n').First(l => l.Contains("card " + card + " ")); return line.Substring(line.LastIndexOf(' ') + 1).TrimEnd(']'); }

	[Fact]
	public void MatchGameIsWonByMatchingTheWinningPair()
	{
		var r = MatchGame(false);
		// The cards on the picture draw above the popup's own nodes.
		var game = Player.instance.popupCanvas.matchGame;
		Assert.True(game.image.GetComponent<Canvas>().sortingOrder > game.matchGameCanvas.sortingOrder);
		// Tries the pairs (0,1),(0,2),(0,3),(1,2),(1,3),(2,3) until probe 51 counts; the 1.2 s
		// wait lets a mismatched pair turn back first.
		for (int i = 0; i < 4 && Count(51) == 0; i++)
			for (int j = i + 1; j < 4 && Count(51) == 0; j++) r.Run(TapUi("card " + i), "wait 0.1", TapUi("card " + j), "wait 1.2");
		// Only red wins here, so matching blue doesn't end the game; completing also fires one
		// close.
		Assert.Equal(new[] { 1, 1 }, new[] { Count(51), Count(50) });
		Assert.True(Passed(r));
	}

	[Fact]
	public void AMatchStaysUpAndAMismatchTurnsBack()
	{
		var r = MatchGame(true);
		r.Run(TapUi("card 0"), "wait 0.2");
		var face = Face(r, 0);
		for (int j = 1; j < 4; j++)
		{
			r.Run(TapUi("card " + j), "wait 0.2");
			var same = Face(r, j) == face;
			r.Run("wait 1.2");
			// After 1.2 s a match stays face up and a mismatch is face down again; card 0 is then
			// turned again for the next try.
			Assert.Equal(same ? new[] { face, face } : new[] { "back", "back" }, new[] { Face(r, 0), Face(r, j) });
			if (same) break;
			r.Run(TapUi("card 0"), "wait 0.2");
		}
		// With both pairs winning, one match doesn't complete.
		Assert.Equal(0, Count(51));
	}

	static Hashtable Piece(int x, int y)
	{
		// A 512x384 quad in atlas 0 whose UVs cover the whole image.
		return T("x", x, "y", y, "w", 512, "h", 384, "atlas", 0, "duplicate_index", -1, "vertices", new float[] { 0, 0, 0, 512, 0, 0, 512, 384, 0, 0, 384, 0 },
			"uv0", new float[] { 0, 0, 1, 0, 1, 1, 0, 1 }, "uv1", new float[] { 0, 0, 1, 0, 1, 1, 0, 1 });
	}

	static Reader Jigsaw()
	{
		// data.bor under jigsaw/t lists one atlas and two pieces, at (0,0) and (512,384); the
		// folder name matches jigsaw_type t.
		var files = new Dictionary<string, byte[]> { { "jigsaw/t/data.bor", BOR.Encode(T("atlas_count", 1, "pieces", L(Piece(0, 0), Piece(512, 384)))) },
			{ "jigsaw/t/0.png", File.ReadAllBytes(Path.Combine(Folder, "cat.png")) } };
		return Open(Popup(30, "jigsaw", L(), L(), "jigsaw_type", "t", "jigsaw_atlas_count", 1, "image", "red"), files);
	}

	// Drags a piece from where it lies to its place on the board, off by the offset given.
	static string Drop(BookPlayer.Popups.Jigsaw.Piece piece, Vector2 offset)
	{
		return DragUi(Screen(piece.transform), Screen(Player.instance.popupCanvas.jigsaw.board, piece.Target + offset));
	}

	[Fact]
	public void JigsawIsDoneWhenEveryPieceIsInPlace()
	{
		var r = Jigsaw();
		Assert.Contains("Content\n        New Game Object [piece", r.Dump());
		foreach (var piece in Player.instance.popupCanvas.jigsaw.pieces) r.Run(Drop(piece, new Vector2(30, -20)), "wait 0.5");
		Assert.Equal(new[] { 1, 1 }, new[] { Count(51), Count(50) });
		Assert.True(Passed(r));
	}

	[Fact]
	public void APieceSnapsOnlyNearItsCell()
	{
		var r = Jigsaw();
		var piece = Player.instance.popupCanvas.jigsaw.pieces[0];
		// (45,30) is too far: the piece neither snaps nor returns to the panel, while (30,-20) and
		// (30,30) do snap.
		r.Run(Drop(piece, new Vector2(45, 30)), "wait 0.5");
		Assert.False(piece.placed || piece.OnPanel);
		// Dropped at board-local (0,-500), below the board, the piece goes back to the panel.
		r.Run(DragUi(Screen(piece.transform), Screen(piece.jigsaw.board, new Vector2(0, -500))), "wait 0.5");
		Assert.True(piece.OnPanel);
		r.Run(Drop(piece, new Vector2(30, 30)), "wait 0.5");
		Assert.True(piece.placed);
		Assert.Equal((Vector3)piece.Target, piece.transform.localPosition);
	}

	// A 5x3 maze (row 0 at the bottom) with a wall in column 2 of rows 0 and 1: the way from (0,1) to (4,1) is over row 2.
	static readonly Hashtable Way = T("way", new[] { 0, 1, 3, 4, 5, 6, 8, 9, 10, 11, 12, 13, 14 }, "in", new[] { 5 }, "out", new[] { 9 });

	static string HoldOnCell(int column, int row, float seconds)
	{
		// World centre of a cell on a board 1024*0.038 by 768*0.038 about the origin: cell (4,1)
		// gives x = 4.5*7.7824-19.456 ≈ 15.56 and y = 1.5*9.728-14.592 = 0.
		var x = (column + 0.5f) * 1024 * 0.038f / 5 - 1024 * 0.038f / 2;
		var y = (row + 0.5f) * 768 * 0.038f / 3 - 768 * 0.038f / 2;
		// Moving only 0.01 over the seconds given keeps the finger held on the cell.
		return Drag(x, y, x + 0.01f, y, seconds);
	}

	[Fact]
	public void MazeHeroFollowsTheFingerAroundTheWallToTheExit()
	{
		var r = Open(Popup(30, "maze", L(Cat(35, 0, 0, "maze_component", T("type", "hero"))), L(), "columns", 5, "rows", 3, "image", "red", "map", Way));
		// The hero starts on the in cell (0,1): x = 0.5*7.7824-19.456 ≈ -15.56.
		Assert.Equal(-15.6f, At(35).x, 1);
		r.Run(HoldOnCell(4, 1, 4));
		// Row 2's centre is at y ≈ 9.73, so y above 5 shows the hero going round the wall; the
		// second hold reaches the exit.
		Assert.True(At(35).y > 5, "over the wall: " + At(35));
		r.Run(HoldOnCell(4, 1, 4));
		Assert.Equal(new[] { 1, 1 }, new[] { Count(51), Count(50) });
		Assert.True(Passed(r));
	}

	[Fact]
	public void MazeActionsSolveOpenTheDoorAndComplete()
	{
		var popup = Popup(30, "maze", L(Cat(35, 0, 0, "maze_component", T("type", "hero")), Cat(36, 0, 0, "maze_component", T("type", "solve")), Cat(37, 0, 0, "maze_component", T("type", "collision"))),
			L(Act(40, "MazeOnSolve", "object", 36, "relations", Rel(41, "Start", "In")), Act(41, "MazeToggleCollision", "object", 37),
				Act(42, "MazeOnCollision", "autostart", true, "object", 36, "relations", Rel(52, "Start", "In", 53, "Start", "Out")),
				Act(43, "MazeOnComplete", "relations", Rel(54, "Start", "Complete")), Probe(52), Probe(53), Probe(54)),
			"columns", 5, "rows", 3, "image", "red", "map", Way.Clone());
		((Hashtable)popup["map"]).AddValues(36, new[] { 11 }, 37, new[] { 12 });
		// The map puts solve object 36 on cell 11 and door 37 on cell 12, row 2 columns 1 and 2,
		// so both lie on the way; cloning keeps Way itself free of them.
		var r = Open(popup);
		r.Run(HoldOnCell(4, 1, 10));
		Assert.Equal(new[] { 1, 1, 1 }, new[] { Count(52), Count(53), Count(54) });
		Assert.False(Get<Node>(37).mazeComponent.mazeCollisionEnabled);
		// The scene's MazeOnComplete takes the place of closing the popup.
		Assert.Equal(new[] { 0, 0 }, new[] { Count(51), Count(50) });
	}

	[Fact]
	public void AShutDoorStopsTheHero()
	{
		var popup = Popup(30, "maze", L(Cat(35, 0, 0, "maze_component", T("type", "hero")), Cat(37, 0, 0, "maze_component", T("type", "collision"))), L(),
			"columns", 5, "rows", 3, "image", "red", "map", Way.Clone());
		((Hashtable)popup["map"]).AddValues(37, new[] { 12 });
		var r = Open(popup);
		r.Run(HoldOnCell(4, 1, 10));
		// Cell 12's column is centred at x = 0, so the hero waits left of the shut door.
		Assert.True(At(35).x < 0, "stopped before the door: " + At(35));
		Assert.Equal(0, Count(51));
	}

	static Reader Pipe()
	{
		var r = Open(Popup(30, "pipe", L(), L(Act(36, "CustomComplete", "autostart", true, "relations", Rel(52, "Start", "Complete")), Probe(52)),
			"columns", 2, "rows", 2, "width", 400, "height", 300, "image", "red", "empty_cells", new int[0]));
		return r.Run("wait 1");
	}

	static Transform[] Tiles() { return Player.instance.popupCanvas.pipe.board.Cast<Transform>().ToArray(); }

	/// <summary>
	/// Quarter taps left to upright, each tap adding 90 degrees: z = 90 gives (4-1)%4 = 3, z = 270
	/// gives 1, z = 0 gives 0.
	/// </summary>
	static int Turns(Transform tile) { return (4 - Mathf.RoundToInt(tile.localEulerAngles.z / 90) % 4) % 4; }

	[Fact]
	public void PipeIsDoneWhenEveryTileIsUpright()
	{
		var r = Pipe();
		Assert.Contains(Tiles(), t => Turns(t) > 0);
		foreach (var tile in Tiles())
			for (int i = Turns(tile); i > 0; i--) r.Run(TapAt(Screen(tile)), "wait 0.4");
		// CustomComplete takes over the popup's end: probe 52 counts and action 21 fires neither
		// Complete nor Close.
		Assert.Equal(new[] { 1, 0, 0 }, new[] { Count(52), Count(51), Count(50) });
	}

	[Fact]
	public void ATileTurnsAQuarterATapAndStaysWhenUpright()
	{
		var r = Pipe();
		var tile = Tiles().First(t => Turns(t) > 1);
		int start = Mathf.RoundToInt(tile.localEulerAngles.z), turns = Turns(tile);
		var angles = new List<int>();
		for (int i = 1; i <= 4; i++)
		{
			r.Run(TapAt(Screen(tile)), "wait 0.4");
			angles.Add(Mathf.RoundToInt(tile.localEulerAngles.z) % 360);
		}
		// E.g. start 180 with 2 turns expects 270, 0, 0, 0.
		Assert.Equal(Enumerable.Range(1, 4).Select(i => i <= turns ? (start + 90 * i) % 360 : 0), angles);
	}

	[Fact]
	public void PurchaseShowsThePriceAndBuys()
	{
		var r = Open(Popup(30, "purchase", L(), L()));
		Assert.Contains("Coins [text \"$ 1.99\"]", r.Dump());
		r.Run("click Buy", "wait 2");
		Assert.True(Player.instance.playerStoreBinding.IsBookPurchased());
		Assert.Equal(new[] { 0, 1 }, new[] { Count(51), Count(50) });
		Assert.Equal("Player [page 1/1 page10 (Scene2D)]", Shown(r));
	}

	static Hashtable Custom()
	{
		// Cat 35 at (0,0) with a self-starting TapTween that runs PopupComplete, and a POPUP_CLOSE
		// button at (10,10).
		return Popup(30, "custom", L(Cat(35, 0, 0), Button(36, "POPUP_CLOSE", 10, 10)), L(Act(37, "TapTween", "autostart", true, "objects", L(35), "relations", Rel(38, "Start", "Complete")), Act(38, "PopupComplete")));
	}

	[Fact]
	public void CustomPopupCompletesByItsOwnActions()
	{
		var r = Open(Custom());
		Assert.Contains("popup page30 (Popup)", Shown(r));
		Assert.True(Start.Host.Find("Popup-30").GetComponent<UnityEngine.UI.Button>().interactable);
		r.Run(Tap(0, 0), "wait 2");
		Assert.Equal(new[] { 1, 1 }, new[] { Count(51), Count(50) });
		Assert.True(Passed(r));
	}

	[Fact]
	public void ClosingEarlyFiresClose()
	{
		var r = Open(Custom());
		// The close button fires Close only, leaving the HUD button unpassed.
		r.Run(Tap(10, 10), "wait 2");
		Assert.Equal(new[] { 0, 1 }, new[] { Count(51), Count(50) });
		Assert.False(Passed(r));
		Assert.Equal("Player [page 1/1 page10 (Scene2D)]", Shown(r));
	}
}
