/*
 * Base for special balls: keeps Bobble's behaviour but skips the random outline and the
 * ColourControl tint.
 */
using UnityEngine;

public class Powerup : Bobble {
    protected override void Awake() {
        base.Awake();
    }

    protected override void Start () {
        base.Start();
    }

    protected override void Update () {
        base.Update();
    }

    protected override void AddOutline() {
        
    }

    protected override void SetBobbleRenderer() {
        
    }
}
