using UnityEngine;

/// <summary>
/// A powerup that passes through bobbles and pops each one it touches, keeping its speed.
/// </summary>
public class CannonBobble : Powerup {
    Vector2 maxVel;

    protected override void Awake() {
        base.Awake();
    }

    // Use this for initialization
    protected override void Start () {
        // Colour is set before base.Start so the pop fragments use the cannonball texture.
        colour = Colour.Cannonball;
        base.Start();
    }

    // Update is called once per frame
    protected override void Update () {
        base.Update();
    }

    protected override void FixedUpdate() {
        base.FixedUpdate();
        // The highest speed seen is kept; dropping below 90% of it restores the kept velocity so
        // collisions don't slow it.
        if (rigidbody2D.velocity.sqrMagnitude >= maxVel.sqrMagnitude * 0.9f) {
            maxVel = rigidbody2D.velocity;
        } else {
            rigidbody2D.velocity = maxVel;
        }
    }

    // Cut out neighbour check, just pop it
    protected override void Hit(Bobble toBobble) {
        toBobble.Pop(0);
        grid.CheckGravity();
        grid.CheckIfComplete();
        rigidbody2D.velocity = maxVel;
    }
}
