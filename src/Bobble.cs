/*
 * A bubble-shooter ball that flies under 2D physics and snaps into a BobbleGrid slot when it
 * strikes a placed ball or the top. Once placed, it may pop, drop or stay. A null coord marks a
 * ball that is not in the grid: flying, popping or falling. PlaceAtCoords registers the slot and,
 * when asked, runs CheckPops, after which the grid checks gravity and completion. Pop and Drop
 * clear the slot, score through the grid's scorer and destroy the object later. Tint and pop
 * texture come from ColourControl's static table, so that table must exist before Start runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(Rigidbody2D))]
public class Bobble : BehaviourBase {
    public enum Colour { Red, Green, Blue, Yellow, Purple, Rainbow, Explodey, Cannonball, NONE }
    [System.Serializable] public struct BobbleDisplayInfo { public Colour colour; public Material material; }

    /// <summary>
    /// Set only by ShowHarness; Pop and Drop detach and tween the harness only when this is true.
    /// </summary>
    public bool supported {get; private set;}

    public Colour colour;
    /// <summary>
    /// Two-element grid coordinate, index 0 being the row compared with grid.maxRows in
    /// PlaceAtCoords; null while the ball holds no grid slot.
    /// </summary>
    public int[] coord {get; private set;}
    public SpriteRenderer bobbleRenderer;
    public SpriteRenderer outlineRenderer;
    public Sprite[] outlines;
    public Color greyColour;
    /// <summary>
    /// A connected same-colour group, this ball included, pops only with at least this many
    /// members; with 3, the new ball plus two matching neighbours is enough.
    /// </summary>
    public int bobbleGroupPopSize = 3;

    public GameObject harness;
    public ParticleSystem popEffect;

    protected BobbleGrid grid;

    protected override void Awake() {
        base.Awake();
        grid = FindObjectOfType<BobbleGrid>();
    }

    protected override void OnEnable() {
        base.OnEnable();
    }

    protected override void OnDisable() {
        base.OnDisable();
        // Pop and Drop null coord before the ball goes away, so this logs only for a ball still
        // holding a grid slot when disabled during play.
        if (Application.isPlaying && coord != null) {
            DebugExtras.Log("Bobble not cleared before scene ended", this);
        }
    }

    // Use this for initialization
    protected override void Start () {
        base.Start();
        // Assign random outline
        AddOutline();
        // Set fill colour match
        SetBobbleRenderer();
        // set colour of pop fragments
        SetPopFragments();
    }

    // Update is called once per frame
    protected override void Update() {
        base.Update();
        // Only loose balls are culled: a ball that rises more than one unit above the camera's top
        // edge is destroyed. With the camera at y 0 and orthographicSize 5, the limit is y 6.
        if (coord == null) {
            Camera cam = Camera.main;
            if (transform.position.y > cam.transform.position.y + cam.orthographicSize + 1) {
                Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// Position at the last fixed step and the speed measured from it, kept so a wall bounce can
    /// reflect the ball's own motion.
    /// </summary>
    Vector2 lastPos;
    Vector2 velocity;
    protected override void FixedUpdate() {
        base.FixedUpdate();
        // Speed is distance moved over the step length: moving 0.1 units in a 0.02 s step gives 5
        // units per second.
        velocity = ((Vector2)transform.position - lastPos)/Time.fixedDeltaTime;
        lastPos = (Vector2)transform.position;
    }

    public void ShowHarness() {
        supported = true;
        harness.gameObject.SetActive(true);
    }

    public void Pop(float delayEffect) {
        // The slot is cleared and coord nulled first, so grid searches and the OnDisable check no
        // longer see this ball.
        grid.ClearSlot(coord);
        coord = null;
        grid.scorer.ScorePop(this);
        // Removing the body and collider stops further collisions while the delayed effect is
        // pending, and disabling stops Update and FixedUpdate.
        Destroy(rigidbody2D);
        Destroy(collider2D);
        enabled = false;
        // The delay lets a popped group go off as a staggered cascade, each ball using the time
        // CheckPops paired with it.
        Invoke("PopEffect", delayEffect);
    }

    void PopEffect() {
        // Unparenting keeps the particles alive after the ball is destroyed; they are removed 2
        // seconds later.
        popEffect.transform.parent = null;
        popEffect.Emit(15);
        if (supported) {
            // The harness is detached, tweened 6 units up over 1 second, then destroyed when the
            // move finishes.
            harness.transform.SetParent(null);
            Tweener.MoveObjectTo(harness, harness.transform.position + Vector3.up * 6, 1, Space.World, MathUtils.Easer.Equations.CubicEaseOut).FinishedMove += () => Destroy(harness);
        }
        Destroy(popEffect.gameObject, 2f);
        Destroy(gameObject);
    }

    public void Drop(bool addScore = true) {
        grid.ClearSlot(coord);
        coord = null;
        if (addScore) {
            grid.scorer.ScoreDrop(this);
        }
        // Only the collider is disabled and the body stays. The fall is a tween of 15 units down
        // lasting 1.2 to 1.8 seconds (1.5 times a random 0.8 to 1.2), after which the ball is
        // destroyed.
        collider2D.enabled = false;
        var t = Tweener.MoveObjectTo(this, transform.position + Vector3.down * 15, 1.5f * Random.Range(0.8f, 1.2f), Space.World, MathUtils.Easer.Equations.QuartEaseIn);
        t.FinishedMove += () => Destroy(gameObject);

        if (supported) {
            harness.transform.SetParent(null);
            Tweener.MoveObjectTo(harness, harness.transform.position + Vector3.up * 6, 1, Space.World, MathUtils.Easer.Equations.CubicEaseOut).FinishedMove += () => Destroy(harness);
        }
    }

    public void TurnGrey() {
        bobbleRenderer.color = greyColour;
    }

    public void Flash() {
        StartCoroutine(_Flash(5));
    }

    /// <summary>
    /// Each flash fades alpha from 1 to 0 and back at 0.4 s per half, so the default 5 flashes take
    /// 4 seconds; each fade is awaited before the next starts.
    /// </summary>
    IEnumerator _Flash(int flashes) {
        Color startColour = bobbleRenderer.color;
        var fadeTime = 0.4f;

        while (flashes > 0) {
            yield return StartCoroutine(LerpValue(1f, 0f, fadeTime, (alpha)=> {
                startColour.a = alpha;
                bobbleRenderer.color = startColour;
            }, null, false, MathUtils.Easer.Equations.CircEaseOut));

            yield return StartCoroutine(LerpValue(0f, 1f, fadeTime, (alpha)=> {
                startColour.a = alpha;
                bobbleRenderer.color = startColour;
            }, null, false, MathUtils.Easer.Equations.CircEaseOut));
				
            flashes --;
        }
        // Restores full alpha on the captured colour so the ball ends opaque whatever the last
        // lerp step left.
        startColour.a = 1f;
        bobbleRenderer.color = startColour;
    }

    #region Connecting to others
    protected virtual void AddOutline() {
        // The outline is picked once at Start; Powerup overrides this to do nothing.
        outlineRenderer.sprite = outlines.RandomElement();
    }

    protected virtual void SetBobbleRenderer() {
        // GetColourInfo indexes ColourControl's dictionary, so every colour a ball can have needs
        // an entry there.
        var colourInfo = ColourControl.GetColourInfo(colour);
        bobbleRenderer.color = colourInfo.colourValue;
    }

    protected virtual void SetPopFragments() {
        var colourInfo = ColourControl.GetColourInfo(colour);
        popEffect.renderer.material.mainTexture = colourInfo.popTexture;
    }

    public void PlaceAtCoords(int[] toCoords, bool checkForPops) {
        // Registers the ball in the grid, snaps it to the slot position under the grid transform,
        // and makes the body kinematic so physics no longer moves it.
        grid.FillSlot(toCoords, this);
        coord = toCoords;
        transform.parent = grid.transform;
        transform.position = grid.GridCoordToWorld(toCoords);
        rigidbody2D.isKinematic = true;

        // Pops are resolved before gravity because popping can leave other balls hanging. If
        // nothing pops and the ball sits at row maxRows or beyond, grid.KillLevel is called with
        // it.
        if (checkForPops) {
            // Check for pop with attached
            var popped = CheckPops();
            if (popped) {
                // Check for gravity with all bobbles
                grid.CheckGravity();
                grid.CheckIfComplete();
            } else if (coord[0] >= grid.maxRows) {
                grid.KillLevel(this);
            }
        }
    }

    protected virtual bool CheckPops() {
        DebugExtras.Assert(coord.Length == 2);
        // group and delayTimes are parallel lists: delayTimes[i] is the pop delay for group[i],
        // and this ball starts both with a delay of 0. The grid call receives both lists and a
        // 0.08 step.
        var group = new List<Bobble>();
        var delayTimes = new List<float>();
        group.Add(this);
        delayTimes.Add(0);

        // Check for neighbour connections
        grid.FindNeighboursOfSameColour(coord, colour, group, 0.08f, delayTimes);

        DebugExtras.Log("Hit group of " + group.Count + " of colour " + colour);

        if (group.Count >= bobbleGroupPopSize) {
            for (var i = 0; i < group.Count; i ++) {
                group[i].Pop(delayTimes[i]);
            }
            DebugExtras.Log("Cleared bobbles, checking if any are hanging");
            return true;
        }
        return false;
    }

    protected virtual void Hit(Bobble toBobble) {
        DebugExtras.Log("Hit");
        // Direction from the struck ball to this one; Atan2 with x and y swapped measures the
        // angle clockwise from straight up.
        var dir = transform.position - toBobble.transform.position;
        var ang = Mathf.Atan2(dir.x, dir.y) * Mathf.Rad2Deg;
        ang = MathUtils.Geometry.NormaliseAngleDegrees(ang);
        DebugExtras.Log("Angle from other " + ang);
        // Dividing by 60 and truncating picks one of six 60-degree sectors: an angle of 75 gives
        // sector 1.
        var neighbPos = (BobbleGrid.NeighbourPosition)(int)(ang/60);
        var newCoord = grid.GetNeighbourCoord(toBobble.coord, neighbPos);
        if (grid.SlotExists(newCoord)) {
            // If that slot is taken, the half of the sector picks the fallback. For 75, 75 % 60 =
            // 15 is under 30, so sector 0 is tried; for 100, 100 % 60 = 40 moves to sector 2.
            // Stepping below 0 wraps to TopLeft, and stepping above 5 wraps to 0 through % 6.
            if (grid.GetBobble(newCoord)) {
                // Figure out if we actually need to swap it
                if (ang % 60 < 30) {
                    neighbPos = neighbPos > 0 ? neighbPos - 1 : BobbleGrid.NeighbourPosition.TopLeft;
                } else {
                    neighbPos = (BobbleGrid.NeighbourPosition)(((int)neighbPos + 1) % 6);
                }
                newCoord = grid.GetNeighbourCoord(toBobble.coord, neighbPos);
                if (grid.GetBobble(newCoord)) {
                    DebugExtras.LogError("Hit other bobble where other neighbours already are?");
                }
            }
            PlaceAtCoords(newCoord, true);
        } else {
            // A slot outside the grid cannot hold the ball, so it is destroyed instead of placed.
            DebugExtras.LogWarning("Bobble hit in impossible place (probably above top)");
            Destroy(gameObject);
        }
    }
    #endregion

    void OnCollisionEnter2D(Collision2D collision) {
        DebugExtras.Log("Hit " + name + " " + collision.gameObject.name);
        var hitOther = collision.collider.GetComponent<Bobble>();
        if (hitOther) {
            // Only a flying ball striking a placed one attaches; two placed balls touching, or two
            // flying ones, are ignored.
            if (coord == null && hitOther.coord != null) {
                Hit(hitOther);
            }
        } else {
            var toName = collision.gameObject.name;
            switch (toName) {
                case "Wall":
                    DebugExtras.Log("Normal " + collision.contacts[0].normal);
                    DebugExtras.Log(velocity + " to " + Vector3.Reflect(velocity, collision.contacts[0].normal));
                    // The velocity measured in FixedUpdate is mirrored about the first contact
                    // normal and replaces the body's velocity.
                    rigidbody2D.velocity = Vector3.Reflect(velocity, collision.contacts[0].normal);
                    break;
                case "Top":
                    // Reaching the object named Top snaps the ball to the grid slot under its
                    // current position and checks for pops.
                    PlaceAtCoords(grid.WorldToGridCoord(rigidbody2D.position), true);
                    break;
                default:
                    DebugExtras.LogWarning("hit unrecognised object " + toName);
                    break;
            }
        }
    }


}
