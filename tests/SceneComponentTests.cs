/*
 * Builds each component on a bare GameObject inside Engine.Build and sets its fields directly. It
 * then steps the engine once so start-up code runs, calls the component's public methods and
 * checks transforms, renderers or materials. Place and Items are the shared helpers for adding a
 * single component or making a batch of named transforms. Fields set before the first Step act as
 * configuration, and the ShuffleSprite test shows that a component may choose nothing until that
 * Step.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The components that scenes place from code: layout, pips, the older stave, spectrum graph, camera warp, shuffled sprite.</summary>
public class SceneComponentTests : GameTest
{
    static T Place<T>(string name) where T : Component { return new GameObject(name).AddComponent<T>(); }
    /// <summary>
    /// Names run from Item0 to Item{n-1}, and zero gives an empty array.
    /// </summary>
    static Transform[] Items(int n) { return Enumerable.Range(0, n).Select(i => new GameObject("Item" + i).transform).ToArray(); }

    [Fact]
    public void GridFillsRowsThenColumnsAndRelaysOnInsertAndRemove()
    {
        Grid grid = null; var items = new Transform[0];
        Engine.Build(() =>
        {
            grid = Place<Grid>("Grid");
            grid.rightSpacing = 2; grid.downSpacing = 1;
            items = Items(5);
            foreach (var t in items) grid.AddItem(t);
        });
        Engine.Step();
        // With right spacing 2 and down spacing 1, the fifth item lands at (2, -1), so here rows
        // hold three items and index 4 sits in column 1 of row 1.
        Assert.Equal(new Vector3(2, -1, 0), items[4].localPosition);
        Assert.Same(grid.transform, items[4].parent);
        // The new direction only shows once a re-layout runs, which RemoveItem triggers.
        grid.fillDirection = Grid.Direction.Down;
        var removed = grid.RemoveItem(0);
        // The removed item is detached from the grid as well as dropped from its list.
        Assert.Null(removed.parent);
        // Filling down three per column, item 4, now at index 3, moves to the top of the second
        // column at (2, 0).
        Assert.Equal(new Vector3(2, 0, 0), items[4].localPosition);
        grid.InsertItem(0, removed);
        // Reinserting at index 0 pushes it back to index 4, which is row 1 of column 1.
        Assert.Equal(new Vector3(2, -1, 0), items[4].localPosition);
        Assert.Equal(items, grid.GetItems());
    }

    [Fact]
    public void CentredMenuCentresItemsAlongItsAxis()
    {
        CentredMenu menu = null; var items = new Transform[0];
        Engine.Build(() =>
        {
            menu = Place<CentredMenu>("Menu");
            menu.spacing = 2; menu.axis = CentredMenu.Axis.Y;
            items = Items(4);
            foreach (var t in items.Take(3)) menu.AddItem(t);
        });
        Engine.Step();
        // Three items spaced 2 are centred on zero: -2, 0, 2.
        Assert.Equal(new[] { -2f, 0f, 2f }, menu.GetItems().Select(t => t.localPosition.y));
        menu.InsertItem(1, items[3]);
        // Four items shift by half a spacing: -3, -1, 1, 3.
        Assert.Equal(new[] { -3f, -1f, 1f, 3f }, menu.GetItems().Select(t => t.localPosition.y));
        menu.RemoveItem(items[0]);
        Assert.Equal(new[] { -2f, 0f, 2f }, menu.GetItems().Select(t => t.localPosition.y));
        // Only the chosen Y axis is laid out, so x stays 0.
        Assert.Equal(0f, items[3].localPosition.x);
    }

    [Fact]
    public void PipsShowFilledAndEmptyAndTakeTheColour()
    {
        Pips pips = null, hiding = null;
        Engine.Build(() =>
        {
            pips = Place<Pips>("Pips");
            pips.filledMat = new Material(Shader.Find("Sprites/Default"));
            pips.emptyMat = new Material(Shader.Find("Sprites/Default"));
            pips.pips = Items(3).Select(t => t.gameObject.AddComponent<SpriteRenderer>()).ToArray();
            hiding = Place<Pips>("SpritePips");
            hiding.filledSprite = Assets.Sprite("PipOn");
            hiding.pips = Items(3).Select(t => t.gameObject.AddComponent<SpriteRenderer>()).ToArray();
        });
        Engine.Step();
        pips.SetFilledPips(2);
        pips.SetPipColour(Color.red);
        // The first two pips take the filled material and the rest the empty one; SetPipColour
        // then tints the material of every pip.
        Assert.Equal(new[] { pips.filledMat, pips.filledMat, pips.emptyMat }, pips.pips.Select(p => p.material));
        Assert.All(pips.pips, p => Assert.Equal(Color.red, p.material.color));
        hiding.SetFilledPips(1);
        // With a filled sprite and no materials, unfilled pips are switched off instead of
        // swapped.
        Assert.Equal(new[] { true, false, false }, hiding.pips.Select(p => p.enabled));
        Assert.Equal("PipOn", ((SpriteRenderer)hiding.pips[0]).sprite.name);
        Assert.Equal(1, hiding.curFilled);
    }

    [Fact]
    public void OlderStavePlacesNotesClefFlatAndExtraLines()
    {
        Stave stave = null;
        Engine.Build(() =>
        {
            stave = Place<Stave>("Stave");
            stave.trebleClef = Assets.Sprite("Treble");
            stave.bassClef = Assets.Sprite("Bass");
            stave.clefRenderer = Place<SpriteRenderer>("Clef");
            stave.note = new GameObject("Note").transform;
            stave.flat = new GameObject("Flat");
            stave.note.parent = stave.flat.transform.parent = stave.transform;
            stave.semiToneSpacing = 0.5f;
            stave.extraLinePrefab = Engine.Prefab(new GameObject("Line").transform);
        });
        // Steps first so lines spawned or removed by the last ShowNote are in place, then reads
        // only the clones of the line prefab.
        float[] Lines() { Engine.Step(); return stave.transform.Cast<Transform>().Where(t => t.name == "Line(Clone)").Select(t => t.localPosition.y).ToArray(); }

        stave.ShowNote(NoteValue.C, 4);
        // At semitone spacing 0.5, C4 sits at -3 on the treble clef with one extra line at its own
        // height.
        Assert.Equal(new[] { -3f }, Lines());
        Assert.Equal((-3f, "Treble", false), (stave.note.localPosition.y, stave.clefRenderer.sprite.name, stave.flat.activeSelf));
        stave.ShowNote(NoteValue.G, 3);
        Assert.Empty(Lines());
        // G3 switches to the bass clef at 1.5 and needs no extra line.
        Assert.Equal((1.5f, "Bass", false), (stave.note.localPosition.y, stave.clefRenderer.sprite.name, stave.flat.activeSelf));
        stave.ShowNote(NoteValue.DFlat, 6);
        // D flat 6 shows the flat at the note's height, 4.5, with extra lines at 3 and 4 below it.
        Assert.Equal(new[] { 3f, 4f }, Lines());
        Assert.Equal((4.5f, 4.5f, true), (stave.note.localPosition.y, stave.flat.transform.localPosition.y, stave.flat.activeSelf));
    }

    [Fact]
    public void SpectrumGraphSpreadsTheBinsAcrossItsLine()
    {
        SpectrumGraph graph = null;
        Engine.Build(() => graph = new GameObject("Graph", typeof(LineRenderer)).AddComponent<SpectrumGraph>());
        Engine.Step();
        graph.ShowSpectrum(new[] { 0f, 0.5f, 1f, 0.25f });
        // Each bin becomes a point at x = index × 0.5 and y = its value, so the fourth bin (0.25)
        // lies at (1.5, 0.25).
        Assert.Equal(new[] { new Vector3(0, 0), new Vector3(0.5f, 0.5f), new Vector3(1, 1), new Vector3(1.5f, 0.25f) },
            graph.GetComponent<LineRenderer>().positions);
    }

    [Fact]
    public void WarpSetsItsMaterialEachTimeTheCameraRenders()
    {
        VCRWarp warp = null;
        Engine.Build(() =>
        {
            warp = new GameObject("WarpCamera", typeof(Camera)).AddComponent<VCRWarp>();
            warp.vcrWarpMap = new Texture2D(8, 8);
            warp.vcrWarpShader = Shader.Find("VCRWarp");
        });
        // Running 15 seconds lets the camera render and blit more than once, and the checks read
        // the material that was last used.
        Engine.Run(15f);
        var mat = Graphics.lastBlitMaterial;
        Assert.Equal(DepthTextureMode.DepthNormals, warp.camera.depthTextureMode);
        Assert.Same(warp.vcrWarpShader, mat.shader);
        Assert.Same(warp.vcrWarpMap, mat.GetTexture("_WarpMap"));
        Assert.Equal(5f, mat.GetFloat("_WarpScale"));
        Assert.Equal(0.5f, mat.GetFloat("_WarpOffset"), 3);
    }

    [Fact]
    public void ShuffleSpritePicksFromItsListOnStart()
    {
        ShuffleSprite shuffle = null;
        Engine.Build(() =>
        {
            shuffle = Place<ShuffleSprite>("Shuffle");
            shuffle.sprites = new[] { Assets.Sprite("A"), Assets.Sprite("B"), Assets.Sprite("C") };
        });
        // No sprite is chosen before the first Step; afterwards it must be one of the three
        // listed, which keeps the random pick testable.
        Assert.Null(shuffle.GetComponent<SpriteRenderer>().sprite);
        Engine.Step();
        Assert.Contains(shuffle.GetComponent<SpriteRenderer>().sprite, shuffle.sprites);
    }
}
