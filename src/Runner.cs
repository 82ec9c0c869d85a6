/*
 * Drives the runner through a rhythm level. Touches made while a ray from the pointer hits a
 * collider become press and release events. A per-frame state machine turns these events into
 * jumps onto notes, hangs, swings to the next note and landings, each judged against
 * RunnerScorer's timing windows. Each event is recorded with its real time and consumed at most
 * once, and the delay since it happened is added back to the time-to-note, so judging reflects the
 * moment the player acted. A mistimed or missed move shows a sign and starts a death sequence that
 * halts scrolling, then rewinds the phrase, skips it or ends the level.
 */
#define DEBUG

using UnityEngine;
using System.Collections;
using MathUtils;

public class Runner : BehaviourBase
{
  /// <summary>
  /// Values map in order to the RunState integers 0, 1 and 2 that the animState setter sends to
  /// every child Animator.
  /// </summary>
  private enum AnimState
  {
    Run,
    JumpHover,
    Land
  }
  
  /// <summary>
  /// Grounded waits to jump onto the next note; Jumping rises to it; Hanging holds until release;
  /// Swinging dips and rises to the following note; Landing falls back after a jump-off outside the
  /// window.
  /// </summary>
  private enum JumpState
  {
    Grounded,
    Jumping,
    Hanging,
    Swinging,
    Landing
  }
  
  #region Public variables
  public float jumpHeight = 1f;
  public float jumpTime;
  public float landTime;
  public float swingUpTime;
  public float swingDepth;
  public float rewindTime = 2f;
  public ObstacleSpawner noteSpawner;
  public RunnerScorer scorer;
  public SuessAPhone sap;
  
  public bool dying = false;
  
  public ParticleSystem instrumentEffects;
  public Animator bapAnim;
  public Animator headAnim;
  #endregion
  
  #region Private variables
  private Animator[] animators;
  private float baseHeight;
  private JumpState jumpState = JumpState.Grounded;
  private AnimState _animState = AnimState.Run;
  private MusicalObject targetNote;
  private Note onNote;
  private Note lastNote;
  /// <summary>
  /// Progress of the vertical move: 0 is the ground and 1 is jumpHeight. Jumping raises it, Landing
  /// lowers it, and Swinging runs it from 1 down to .5 and back.
  /// </summary>
  private float jumpAmount;
  /// <summary>
  /// Whether the last jump or jump-off fell inside its timing window; an invalid one ends in death
  /// once its move completes.
  /// </summary>
  private bool validJump;
  private bool madeSwing;
  private bool swingingUp;
  
  //input
  private float inputDownTime = -1f;
  /// <summary>
  /// Presses and releases alternate: a press is recorded only when the last release is at least as
  /// recent, and a release only when the last press is at least as recent.
  /// </summary>
  private float inputUpTime = 0;
  
  /// <summary>
  /// False while the latest press or release waits to be consumed. The Try methods set both flags
  /// together, so consuming one event also discards the other.
  /// </summary>
  private bool lastDownUsed = true;
  private bool lastUpUsed = true;
  
  private int lastNumTouches;
  #endregion
  
  #region Private properties
  private AnimState animState {
    get {
      return _animState;
    }
    // Particles emit only while hovering, matching the instrument animation.
    set {
      _animState = value;
      switch (value) {
        case AnimState.Run:
          foreach (Animator a in animators) {
            a.SetInteger("RunState", 0);
            instrumentEffects.enableEmission = false;
          }
          break;
        case AnimState.JumpHover:
          foreach (Animator a in animators) {
            a.SetInteger("RunState", 1);
            instrumentEffects.enableEmission = true;
          }
          break;
        case AnimState.Land:
          foreach (Animator a in animators) {
            a.SetInteger("RunState", 2);
            instrumentEffects.enableEmission = false;
          }
          break;
      }
    }
  }
  #endregion
  
  #region Unity methods
  protected override void Awake ()
  {
    base.Awake ();
    animators = GetComponentsInChildren<Animator>();
  }

  protected override void Start ()
  {
    base.Start ();
    baseHeight = transform.localPosition.y;
    
    //load player head and bap
    if (PlayerControl.playerLoaded) {
      AvatarControl.SetRunnerHead(headAnim, PlayerControl.playerAvi);
      AvatarControl.SetRunnerBap(bapAnim, PlayerControl.playerBap);
    }
  }
  
  /// <summary>
  /// Restores the initial times and marks both events consumed, so touches made during the death
  /// sequence cannot act afterwards.
  /// </summary>
  public void ResetInputs ()
  {
    inputDownTime = -1f;
    inputUpTime = 0;
    lastDownUsed = true;
    lastUpUsed = true;
  }
  
  private bool TryUseDownInput() {
    if (!lastDownUsed) {
      lastDownUsed = true;
      lastUpUsed = true;
      return true;
    }
    return false;
  }
  
  private bool TryUseUpInput() {
    if (!lastUpUsed) {
      lastUpUsed = true;
      lastDownUsed = true;
      return true;
    }
    return false;
  }
  
  private void InputDown ()
  {
    if (noteSpawner.isRest) {
      Note nextNote = noteSpawner.GetNextNote(lastNote);
      float timeToNote = nextNote ? noteSpawner.GetTimeToNote(nextNote) : float.MaxValue;
    }
    
    // A second finger going down before a release is ignored, since the unreleased press is still
    // newer than the last release.
    if (inputDownTime <= inputUpTime) {
      lastDownUsed = false;
      inputDownTime = Time.realtimeSinceStartup;
    }
  }

  private void InputUp ()
  {
    if (inputUpTime <= inputDownTime) {
      lastUpUsed = false;
      inputUpTime = Time.realtimeSinceStartup;
    }
  }

  protected override void Update ()
  {
    base.Update();
    
    int curNumTouches = Input.touches.Length;
    RaycastHit hit;
    Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
    // Touch-count changes register only while the ray hits a collider, yet the count is stored
    // every frame, so a change made off the collider is lost.
    if (Physics.Raycast(ray, out hit, 1000000f)) {
      if (curNumTouches > lastNumTouches) {
        InputDown();
      }
      else if (curNumTouches < lastNumTouches) {
        InputUp();
      }
    }
    lastNumTouches = curNumTouches;
    
    // After the level ends, the runner keeps moving right at run speed and descends at 1/landTime
    // units per second until near the ground.
    if(noteSpawner.levelDone)
    {
      transform.Translate(Vector3.right * noteSpawner.runSpeed * Time.deltaTime);
      
      if (transform.position.y > 0.01f) {
        jumpState = JumpState.Landing;
        animState = AnimState.Land;
        transform.SetYPos(Mathf.Max(0, transform.localPosition.y - Time.deltaTime/landTime));
      }
      else {
        jumpState = JumpState.Grounded;
        animState = AnimState.Run;
      }
    }
    
    // Timing is judged only while the scroller moves; _Die sets the speed to zero, which freezes
    // this state machine.
    if(Scroller.baseSpeed < 0f)
    {
      Note nextNote = noteSpawner.GetNextNote(lastNote);
      // Positive means the next note's start is still ahead. With no next note the value is huge,
      // so Grounded never reports a miss.
      float timeToNote = nextNote ? noteSpawner.GetTimeToNote(nextNote) : float.MaxValue;
      switch (jumpState) {
        case JumpState.Grounded:
          animState = AnimState.Run;
          // For example, with jumpOnTimeAllowance 0.3, a note that started 0.4 s ago (timeToNote
          // -0.4) takes the miss branch.
          if (timeToNote > -scorer.jumpOnTimeAllowance) {
            TryJump(nextNote, timeToNote);
          }
          else if (nextNote) {
            DebugExtras.Log("Too far from next note at " + timeToNote, nextNote);
            nextNote.Flash();
            if (!dying) {
              scorer.ShowScoreSign("MISSED!", 2f);
              Die();
            }
          }
          break;
        case JumpState.Jumping:
          animState = AnimState.JumpHover;
          // The jump takes jumpTime seconds, and the outcome is decided only on reaching the top,
          // so an invalid jump dies on arrival.
          jumpAmount += Time.deltaTime/jumpTime;
          if (jumpAmount < 1f)
            transform.SetYPos(jumpHeight * (float)Easer.QuadEaseOut(jumpAmount));
          else {
            jumpAmount = 1f;
            transform.SetYPos(jumpHeight);
            //landed on note
            if (validJump) {
              onNote = (Note)targetNote;
              lastNote = onNote;
              targetNote = null;
              jumpState = JumpState.Hanging;
            }
            //landed outside note
            else {
              targetNote.Flash();
              if (!dying) {
                scorer.ShowScoreSign("TOO EARLY!", 2f);
                Die();
              }
            }
          }
          break;
        case JumpState.Landing:
          animState = AnimState.Land;
          jumpAmount -= Time.deltaTime/landTime;
          if (jumpAmount > 0) {
            transform.SetYPos(jumpHeight * Mathf.Clamp01((float)Easer.CubicEaseIn(jumpAmount)));
          }
          else {
            jumpAmount = 0f;
            transform.SetYPos(0f);
            // After a jump-off outside the window, validJump is false here, so the fall ends in
            // death.
            if (validJump) {
              jumpState = JumpState.Grounded;
            }
            else {
              lastNote.Flash();
              if (!dying) {
                scorer.ShowScoreSign("TOO EARLY!", 2f);
                Die();
              }
            }
          }
          break;
        case JumpState.Hanging:
          animState = AnimState.JumpHover;
          MusicalObject nextObj = noteSpawner.GetNextMusicalObject(onNote);
          float timeToObj = noteSpawner.GetTimeToNote(nextObj);
          // Hanging lasts until release, but dies once the next object's start is more than
          // lateJumpOffAllowance in the past.
          if (timeToObj > -scorer.lateJumpOffAllowance && timeToNote > -scorer.jumpOnTimeAllowance) {
            TryJumpOff(nextObj, timeToObj);
          }
          else {
            nextObj.Flash();
            if (!dying) {
              scorer.ShowScoreSign("TOO LATE!", 2f);
              Die();
            }
          }
          break;
        case JumpState.Swinging:
          animState = AnimState.Land;
          if (noteSpawner.isRest) {
            transform.SetYPos(baseHeight);
            jumpState = JumpState.Grounded;
          }
          else {
            // Dip phase: jumpAmount falls from 1 to .5 over swingUpTime seconds, lowering the
            // runner by swingDepth. It then waits at the bottom until madeSwing is set by a timely
            // press.
            if (!swingingUp) {
              jumpAmount -= Time.deltaTime/(swingUpTime*2f);
              transform.SetYPos(jumpHeight - swingDepth * (1-(float)Easer.CubicEaseOut((jumpAmount-.5f)*2)));
              if (jumpAmount < .5f) {
                swingingUp = true;
                transform.SetYPos(jumpHeight - swingDepth);
              }
            }
            else if (madeSwing) {
              jumpAmount += Time.deltaTime/(swingUpTime*2f);
              if (jumpAmount < 1f) {
                transform.SetYPos(jumpHeight - swingDepth * (1-(float)Easer.CubicEaseOut((jumpAmount-.5f)*2)));
              }
              else {
                swingingUp = false;
                jumpAmount = 1;
                transform.SetYPos(jumpHeight);
                onNote = (Note)targetNote;
                lastNote = onNote;
                targetNote = null;
                jumpState = JumpState.Hanging;
              }
            }
            
            if (!madeSwing) {
              float timeToTarget = noteSpawner.GetTimeToNote(targetNote);
              
              if (timeToTarget > -scorer.jumpOnTimeAllowance) {
                if (TryUseDownInput()) {
                  // Shifts the time back to the moment of the press; e.g. 0.05 s to go now with a
                  // press made 0.1 s ago gives 0.15.
                  timeToTarget += Time.realtimeSinceStartup - inputDownTime;
                  DebugExtras.Log("swinging, time to next note: " + timeToTarget);
                  if (scorer.IsAtNoteOrRestStart(timeToTarget)) {
                    DebugExtras.Assert(targetNote is Note, "Tried to swing from note to rest");
                    madeSwing = true;
                    scorer.Swung(timeToTarget, targetNote.noteType);
                    sap.PlayNote(targetNote.noteType, noteSpawner.metronome.bpm, RunnerScorer.comboLevel);
                    StatTracker.SubmitEvent("SpikeJumped");
                  }
                  else {
                    targetNote.Flash();
                    if (!dying) {
                      scorer.ShowScoreSign("TOO EARLY!", 2f);
                      Die();
                    }
                  }
                }
              }
              else {
                targetNote.Flash();
                if (!dying) {
                  scorer.ShowScoreSign("TOO LATE!", 2f);
                  Die();
                }
              }
            }
          }
          break;
      }
    }
  }
  
  protected override void LateUpdate ()
  {
    base.LateUpdate();
    
    // Every live particle's velocity is replaced each frame with the layer-0 scroll speed plus 0.6
    // along the effect's forward axis, so particles move with the scrolling scenery.
    ParticleSystem.Particle[] particles = new ParticleSystem.Particle[instrumentEffects.particleCount];
    int numParticlesAlive = instrumentEffects.GetParticles(particles);
    Vector3 drift = new Vector3(Scroller.GetLayerScrollSpeed(0), 0, 0) + instrumentEffects.transform.forward * 0.6f;
    for (int i = 0; i < numParticlesAlive; i++) {
      particles[i].velocity = drift;
    }
    instrumentEffects.SetParticles(particles, numParticlesAlive);
  }
  #endregion
  
  #region Private methods
  private void Die()
  {
    // Callers also check dying, so one mistake starts one death sequence; nothing happens once the
    // level is done.
    if(enabled && !noteSpawner.levelDone)
    {
      DebugExtras.Log("DIE!!!");
      dying = true;
      StartCoroutine( _Die() );
    }
  }
  
  /// <summary>
  /// Waits two seconds with metronome and scrolling stopped. In Endless mode it then ends the level
  /// and leaves dying set. Otherwise it spends a life to rewind to the phrase start, or skips to
  /// the phrase end when none remain, then restarts the runner from the ground.
  /// </summary>
  private IEnumerator _Die()
  {
    instrumentEffects.enableEmission = false;
    
    noteSpawner.metronome.Stop(true);
    Scroller.baseSpeed = 0f;
    yield return new WaitForSeconds (2);
    
    if (RhythmMaster.gameMode == GameMode.Endless) {
      RhythmMaster.LevelComplete();
    }
    else {
      if(RunnerScorer.TryUseLife())
      {
        yield return StartCoroutine(Rewind());
      }
      else
      {
        yield return StartCoroutine(SkipPhrase());
      }
      
      transform.SetYPos(baseHeight);
      jumpState = JumpState.Grounded;
      noteSpawner.StartRunning();
      onNote = null;
      lastNote = noteSpawner.GetLastNote();
      ResetInputs ();
    }
  }
  
  private IEnumerator Rewind()
  {
    scorer.ResetScore(rewindTime);
    yield return noteSpawner.RewindToPhraseStart(rewindTime);
    dying = false;
  }
  
  private IEnumerator SkipPhrase()
  {
    scorer.ResetScore(rewindTime);
    yield return noteSpawner.FastForwardToPhraseEnd( rewindTime );
    dying = false;
  }
  
  /// <summary>
  /// Acts only on a pending release. Inside the end window it either drops to the ground when a
  /// rest follows, or starts a swing toward the next note. Outside the window it enters Landing
  /// with validJump false.
  /// </summary>
  private void TryJumpOff(MusicalObject nextNote, float timeTo)
  {
    if (TryUseUpInput()) {
      timeTo += Time.realtimeSinceStartup - inputUpTime;
      DebugExtras.Log("Jump off at " + timeTo + " from end of note");
      onNote.Highlight(false);
      onNote = null;
      // Swinging begins its dip from 1, so this is set before choosing the branch.
      jumpAmount = 1f;
      sap.StopEarly();
      
      if (scorer.IsAtNoteOrRestEnd(timeTo)) {
        validJump = true;
        if (nextNote is Rest) {
          Debug.Log(" atravesamos pasadizo");
          
          transform.SetYPos(baseHeight);
          scorer.JumpedOff(timeTo);
          jumpState = JumpState.Grounded;
          StatTracker.SubmitEvent("NoteJumped");
        }
        else {
          targetNote = nextNote as Note;
          DebugExtras.Log("Swinging");
          jumpState = JumpState.Swinging;
          swingingUp = false;
          madeSwing = false;
        }
      }
      else {
        jumpState = JumpState.Landing;
        validJump = false;
      }
    }
  }

  private void TryJump(MusicalObject nextNote, float timeToNote)
  {
    // The press is consumed before nextNote is checked, so a press with no next note is dropped.
    if (TryUseDownInput() && nextNote) {
      DebugExtras.Log("Jumping");
      lastDownUsed = true;
      lastUpUsed = true;
      
      timeToNote += Time.realtimeSinceStartup - inputDownTime;
      jumpState = JumpState.Jumping;
      targetNote = nextNote;
      jumpAmount = 0f;
      // The note sounds for every jump, including one into a rest that will end in death.
      sap.PlayNote(targetNote.noteType, noteSpawner.metronome.bpm, RunnerScorer.comboLevel);
      if (scorer.IsAtNoteOrRestStart(timeToNote) && nextNote && nextNote is Note) {
        validJump = true;
        scorer.Jumped(timeToNote, targetNote.noteType);
      }
      else {
        DebugExtras.Log("Jumping into rest " + timeToNote);
        validJump = false;
      }
    }
  }
  #endregion
}
