/*
 * Powerup ball whose colour is set to Rainbow before base start-up picks its pop fragment texture.
 */
using UnityEngine;

public class RainbowBobble : Powerup {
    public Colour[] canPopColours;

    protected override void Awake() {
        base.Awake();
    }

    protected override void Start () {
        colour = Colour.Rainbow;
        base.Start();
    }

    protected override void Update () {
        base.Update();
    }
}
