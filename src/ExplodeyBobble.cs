/*
 * Powerup ball that, once placed, pops every grid neighbour regardless of colour, then itself.
 */
using UnityEngine;

public class ExplodeyBobble : Powerup {
    protected override void Awake() {
        base.Awake();
    }

    protected override void Start () {
        colour = Colour.Explodey;
        base.Start();
    }

    protected override void Update () {
        base.Update();
    }

    /// <summary>
    /// Neighbours pop after 0.08 s and this ball at once; returning true makes PlaceAtCoords run
    /// the gravity and completion checks.
    /// </summary>
    protected override bool CheckPops() {
        DebugExtras.Assert(coord.Length == 2);
        foreach (var neighbour in grid.GetNeighbours(coord)) {
            neighbour.Pop(0.08f);
            DebugExtras.Log("Cleared bobbles, checking if any are hanging");
        }
        Pop(0);
        return true;
    }
}
