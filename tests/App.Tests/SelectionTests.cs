using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

// Selection and undo, from the start: in a new project, undo with nothing to undo; a room, a door in its wall, two chairs and
// the floor's height, all undone (Ctrl+Z, the top panel's UndoButton) to the empty floor and redone (Ctrl+Y, Ctrl+Shift+Z,
// RedoButton) to the same state; the chairs selected with a click and a Ctrl+click, copied and pasted (two more); after a
// visit to 3D, grouped (undone and redone) and ungrouped, cloned by an Alt+drag; one moved with the arrow, left out of the
// plan (the object panel's toggle), another aligned to it (the group panel's button); the first moved with the 3D gizmo,
// mirrored (Y) and deleted; back in 2D, two roofs (the old object window) aligned and their toggles turned off, the window
// closed and the roof under the pointer clicked again (selected, the window back), one locked and not moved by a drag; after three
// more saves and 14 one-frame presses of S (each pans the plan a twentieth of a frame's pan, the axis back at 0 between them) the
// other clicked where it was dropped and deleted. Each step is saved
// (Alt+Shift+S); ScrollLock is held all along so that the app's own idle save (ProjectSerializer) adds no version between them.
// The plan: 270 pixels a metre, the floor's origin at the screen's centre (960, 540).
public class SelectionTests
{
    /// <summary>
    /// The host's input is one command a line, and "wait N" lets N frames pass. This signs in as
    /// anna and opens project 1 from scratch, leaving the projects list closed.
    /// </summary>
    const string SignIn = "wait 120\nweb TokensUpdate {\"access_token\":\"anna\",\"refresh_token\":\"anna\",\"expires_in\":86400}\n" +
        "web ScreenEntrySuccess\nweb ScreenEntryClose true\nwait 180\nweb OpenProject \"1\"\nwait 120\n" +
        "web ProjectAction \"scratch\"\nweb CloseProjects true\nwait 10\n";
    /// <summary>
    /// A save is Alt+Shift+S, and 120 frames go by before the next line so that each save ends as
    /// its own version.
    /// </summary>
    const string Save = "keydown LeftAlt\nkeydown LeftShift\nkey S\nkeyup LeftShift\nkeyup LeftAlt\nwait 120\n";

    /// <summary>
    /// Each click comes 3 frames after the pointer is moved to the same point, and 15 frames follow
    /// it.
    /// </summary>
    static string Clicks(params (int x, int y)[] points) =>
        string.Concat(points.Select(p => $"mouse {p.x} {p.y}\nwait 3\nclick {p.x} {p.y}\nwait 15\n"));

    // keys pressed with Ctrl (and Shift) held, 30 frames apart
    static string Ctrl(string keys, bool shift = false) => "keydown LeftControl\n" + (shift ? "keydown LeftShift\n" : "") +
        string.Concat(keys.Select(k => $"key {k}\nwait 30\n")) + (shift ? "keyup LeftShift\n" : "") + "keyup LeftControl\nwait 10\n";

    // the first lot the catalogue's search finds, dragged from the top left of its list to the plan's point X Y
    static string Drop(string text, int x, int y, bool first = false) =>
        (first ? "press SearchButton\nwait 5\npress SearchButton\nwait 5\n" : "press resetSearchButton\npress SearchButton\nwait 5\n") +
        $"type {text}\nkey Return\nwait 30\nmouse 60 1020\nkeydown Mouse0\nwait 2\nmouse 400 800\nwait 5\nmouse {x} {y}\nwait 10\nkeyup Mouse0\nwait 60\n";

    /// <summary>
    /// Four moves, i = 0…3, with integer division. From (1400, 540) to (1400, 700) the moves go to
    /// x 1401, 1401, 1401, 1400 and y 540, 593, 646, 700. The first move is one pixel off the
    /// pressed point, and the last lands exactly on the target.
    /// </summary>
    static string Drag((int x, int y) from, (int x, int y) to) => $"mouse {from.x} {from.y}\nwait 3\nkeydown Mouse0\nwait 2\n" +
        string.Concat(Enumerable.Range(0, 4).Select(i => $"mouse {from.x + 1 + (to.x - from.x - 1) * i / 3} {from.y + (to.y - from.y) * i / 3}\nwait 2\n")) + "wait 3\nkeyup Mouse0\nwait 20\n";

    [Fact]
    public void EditsAreUndoneAndRedoneAndChairsAreCopiedGroupedMovedMirroredAndDeleted()
    {
        using var server = ServerAndHost.Start();
        server.CreateProject("Flat");   // the page's cabinet creates the project
        // (960, 150) is on the empty plan, 1.44 m above the origin and outside the room. The next
        // click picks the chair at the origin, and the Ctrl+click adds the one 440 px to the right
        // (440 / 270 = 1.63 m).
        string both = Clicks((960, 150), (960, 540)) + "keydown LeftControl\n" + Clicks((1400, 540)) + "keyup LeftControl\nwait 5\n";
        // The whole script gets 180000 ms. The door dropped at (420, 270) is 2 m left of and 1 m
        // above the origin, which is on the room's top wall.
        string output = server.RunHost(SignIn + "keydown ScrollLock\nkey Escape\nwait 5\n" + Ctrl("Z") + "press UndoButton\nwait 10\n" +
            "key Alpha2\nwait 10\n" + Clicks((150, 270), (690, 270), (690, 810), (150, 810), (150, 270)) + "key Escape\nwait 10\n" +   // a room, x -3 … -1
            Drop("Interior", 420, 270, true) + Drop("Malmo", 960, 540) + Drop("Malmo", 1400, 540) +
            "press FloorsSettingsButton\nwait 5\npress Height\ntype 3.2\nkey Return\nwait 10\nkey Escape\nwait 10\n" + Save +   // v1
            Ctrl("ZZZZZZZZZZZ") + "press UndoButton\nwait 30\n" + Save +                                                          // v2: all undone
            Ctrl("YYYYYY") + Ctrl("ZZZ", true) + "press RedoButton\nwait 30\npress RedoButton\nwait 30\n" + Save +                 // v3: all redone
            both + "text RightWindowsParent\n" + Ctrl("CV") + Clicks((1180, 300)) + Save +                                         // v4: pasted there
            "web SetView \"3d\"\nwait 150\nweb SetView \"2d\"\nwait 60\n" +                                                       // plan clicks after 3D
            both + Ctrl("G") + "text RightWindowsParent\n" + Save + Ctrl("ZY") + Ctrl("G", true) + Save +                          // v5, v6
            "mouse 1180 400\nwait 3\nkeydown LeftAlt\n" + Drag((1400, 540), (1400, 700)) + "keyup LeftAlt\n" + Save +                     // v7: clones stay
            Clicks((960, 150), (960, 540)) + "keydown RightArrow\nwait 3\nkeyup RightArrow\nwait 20\npress showOnPlan\n" +         // v8: a step right,
            "keydown LeftControl\n" + Clicks((1400, 699)) + "keyup LeftControl\npress align-bottom\nwait 10\n" + Save +            // out of plan, aligned
            Clicks((960, 150), (963, 540)) + "web SetView \"3d\"\nwait 150\nclick 1248 540\nwait 60\n" + Drag((1340, 460), (1430, 460)) + Save + // v9: gizmo
            "key Y\nwait 10\n" + Save + "key Delete\nwait 10\n" + Save + "web SetView \"2d\"\nwait 60\n" +                       // v10, v11
            Drop("Gable", 1700, 300) + Drop("Gable", 1800, 800) + Clicks((1700, 300)) + "keydown LeftControl\n" + Clicks((1800, 800)) +
            "keyup LeftControl\npress AlignTop\npress alwaysDraw\npress tggDontShowOnRender\nwait 10\n" + Save +                 // v12: roofs
            "press PlanObjectGUI/CloseButton\nwait 5\ntext PlanObjectGUI/Caption\nclick 1800 800\nwait 15\ntext PlanObjectGUI/Caption\n" + // closed, re-clicked
            "key Escape\nwait 5\n" + Clicks((1700, 800)) + "press blockedToggle\nmouse 1300 1000\nwait 5\n" + Drag((1700, 800), (1700, 950)) + Save + // v13: locked
            "key Escape\nmouse 1000 150\nwait 5\n" + Save + Save + Save + string.Concat(Enumerable.Repeat("key S\nwait 3\n", 14)) + Clicks((1800, 800)) + "key Delete\nwait 10\n" + Save +       // v14: the other deleted
            "keyup ScrollLock\nquit\nwait 5\npress Confirm\nwait 150\n", 180000);

        Assert.DoesNotContain("[Exception]", output);
        // Versions are ordered by the number after "v", so v10 comes after v9, where plain string
        // order would put it before v2.
        var saved = Directory.GetFiles(server.DataPath("projects/1"), "v*.u3d").OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f).Substring(1)))
            .Select(f => ProjectSaverStatic.DeserializeProject(File.ReadAllBytes(f)).floors.Single()).ToList();
        // Seventeen saves are pressed. The three after v13, with nothing changed between them, are
        // expected to add no version.
        Assert.Equal(14, saved.Count);
        // Null lists count as empty and numbers use the invariant culture, so an empty floor reads
        // "points  walls 0 …" with two spaces.
        string State(FSFloor f) => FormattableString.Invariant($"h {f.height} points {string.Join(" ", (f.points ?? new List<FSPoint>()).Select(p => $"{p.Position.x:0.00},{p.Position.z:0.00}"))} ") +
            FormattableString.Invariant($"walls {f.walls?.Count ?? 0} doors {(f.walls ?? new List<FSWall>()).Sum(w => w.doors?.Count ?? 0)} rooms {f.rooms?.Count ?? 0} chairs {string.Join(" ", (f.furnitures ?? new List<FSFurniture>()).Select(c => $"{c.id}:{c.position.x:0.00},{c.position.z:0.00}"))}");
        // Chair 7 sits at the origin and chair 8 1.63 m right of it. "-?" accepts a negative zero,
        // which prints as "-0.00".
        Assert.Matches(@"^h 3.2 points (-?[0-9.]+,-?[0-9.]+ ){4}walls 4 doors 1 rooms 1 chairs 7:-?0.00,-?0.00 8:1.63,-?0.00$", State(saved[0]));
        // The height undone from 3.2 reads 2.8.
        Assert.Matches(@"^h 2.8 points  walls 0 doors 0 rooms 0 chairs $", State(saved[1]));    // nothing left to undo
        Assert.Equal(State(saved[0]), State(saved[2]));                                          // redone: the same again

        Assert.Contains("TEXT RightWindowsParent: Objects settings | Replace | Selected objects: 2 |", output);   // the two chairs' window
        Assert.Contains("TEXT RightWindowsParent: Group | Replace | Group name |", output);                     // the group's, its name field
        Assert.Equal(4, saved[3].furnitures.Count);                                          // two copies, where the mouse let them go
        // The paste point is 240 px above the centre, 0.89 m, and is saved as z -0.89.
        Assert.Contains(saved[3].furnitures, c => Math.Abs(c.position.z + 0.89f) < 0.01f);
        Assert.Equal(new[] { "7,8" }, saved[4].groups.Select(g => g.furnIds));              // grouped; undone, redone, ungrouped
        Assert.Empty(saved[5].groups ?? new List<FSGroup>());
        FSFurniture Chair(int v, int id) => saved[v].furnitures.Single(c => c.id == id);
        // Both are rounded to 2 places so the floats compare exactly.
        Assert.Equal(new[] { 0f, 1.63f }, new[] { 7, 8 }.Select(id => MathF.Round(Chair(5, id).position.x, 2)));   // where they were
        Assert.Equal(6, saved[6].furnitures.Count);                                          // Alt+drag: the two moved, their clones stay
        // The Alt+drag moved the pair 160 px down: 160 / 270 = 0.59 m.
        Assert.Equal(0.59f, Chair(6, 8).position.z, 2);
        // Chair 7's clone is the one with an id above 8 left at the origin.
        var clone = saved[6].furnitures.Single(c => c.id > 8 && Math.Abs(c.position.x) < 0.01f && Math.Abs(c.position.z) < 0.01f).id;
        Assert.Equal(0.01f, Chair(7, clone).position.x, 3);                                  // the arrow's step
        Assert.False(Chair(7, clone).includeToPlan);                                         // the panel's "include to plan"
        Assert.Equal(0f, Chair(7, 8).position.z, 2);                                         // aligned to the bottom
        // The gizmo drag is 90 px in the 3D view, so only a range is checked.
        Assert.InRange(Chair(8, clone).position.x, 0.4f, 0.8f);                              // dragged by the gizmo
        Assert.True(Chair(9, clone).mirrored);
        Assert.DoesNotContain(saved[10].furnitures, c => c.id == clone);
        Assert.Equal(5, saved[10].furnitures.Count);
        var roofs = saved[11].roofs;                                                         // the old window's align and toggles
        Assert.Equal(2, roofs.Count);
        Assert.Equal(roofs[0].pos.z, roofs[1].pos.z, 2);
        Assert.All(roofs, r => Assert.False(r.alwaysDraw));
        Assert.All(roofs, r => Assert.Contains("b_dontShowOnRender:True", r.options));
        // IndexOf gives -1 when the text is absent, so "closed > 0" also requires the window to
        // have been closed. The roof's caption must then appear after that point.
        int closed = output.IndexOf("No UI element named PlanObjectGUI/Caption");                // the old window closed, the roof
        Assert.True(closed > 0 && output.IndexOf("TEXT PlanObjectGUI/Caption: Roof", closed) > closed);   // clicked again
        Assert.Single(saved[12].roofs, r => r.isBlocked);                                   // a roof locked (its toggle) is not dragged
        // Positions are compared with v12 (roofs), so the drag moved neither roof.
        Assert.Equal(roofs.Select(r => (r.pos.x, r.pos.z)), saved[12].roofs.Select(r => (r.pos.x, r.pos.z)));
        // The click at (1800, 800) would miss the roof if the S presses had panned the plan. Only
        // the locked roof is left.
        Assert.True(Assert.Single(saved[13].roofs).isBlocked);                               // the saves left the plan where it was: the other roof clicked
    }

    // An undo whose command throws (logged) leaves the command on the undo list and the history free for the next undo,
    // as the hotkeys and the project's save (which wait while Processing) expect; the coroutine is run as the player runs it.
    [Fact]
    public void AnUndoThatThrowsKeepsItsCommandAndEndsTheRun()
    {
        // A fresh stack so that the counts below start at 0. It is reset to null at the end for
        // other tests.
        UndoRedo.SetCurrentUndoRedoStack(new UndoRedoStack(false));
        UndoRedo.InsertIntoUndoRedo(new FailingCommand());
        // Runs it as the player does: a yielded IEnumerator is run to its end before the outer one
        // resumes.
        var running = new Stack<IEnumerator>(new[] { UndoRedo.Undo() });
        while (running.Count > 0)
        {
            bool moved;
            // An exception from MoveNext ends the whole run, as the player's stop of the coroutine
            // does.
            try { moved = running.Peek().MoveNext(); }
            catch (InvalidOperationException) { break; }   // the player logs it and stops the coroutine
            if (!moved) running.Pop();
            else if (running.Peek().Current is IEnumerator nested) running.Push(nested);
        }
        // The command is still on the undo list, and nothing reached redo.
        Assert.Equal(1, UndoRedo.UndoCount);
        Assert.Equal(0, UndoRedo.RedoCount);
        Assert.False(UndoRedo.Processing);
        UndoRedo.SetCurrentUndoRedoStack(null);
    }

    class FailingCommand : ICommand
    {
        public override IEnumerator UnExecute()
        {
            // The throw comes on the second step, after the undo has started, not on the first
            // MoveNext.
            yield return null;
            throw new InvalidOperationException("the object to restore is gone");
        }
    }
}
