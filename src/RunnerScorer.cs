/*
 * Scores the runner's jumps and drives the HUD text, combo, lives and floating score signs. Each
 * judged jump earns base points by timing grade, multiplied by the combo level, and Update then
 * pays scorePerSixteenth for each sixteenth of the note's length that the metronome passes. Score
 * and lives are static. savedScore records the score at each phrase end so a death can roll back
 * to it, and the lives left per phrase feed the final bonus.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using MathUtils;

public class RunnerScorer : StaticBehaviour<RunnerScorer>
{
  #region Public variables
  public Text scoreText;
  public Text comboText;
  public GameObject scoreRoot;
  public int startLives = 3;
  public PipsUI lifePips;
  public GameObject hudRibbonEnd;
  [Header("ScoreSigns")]
  public ScoreSign scoreSign;
  public float scoreSignHeight = 1;
  public Color comboTextColour;
  public Color scoreTextColor;
  [Header("Score")]
  public int jumpOnScore = 25;
  public int goodJumpOnScore = 50;
  public int perfectJumpOnScore = 100;
  
  public int jumpOffScore = 25;
  public int goodJumpOffScore = 50;
  public int perfectJumpOffScore = 100;
  
  public float perfectTimeAllowance = .05f;
  public float goodTimeAllowance = .1f;
  public float jumpOnTimeAllowance = .3f;
  
  public bool allowEarlyJumpOff = true;
  public float earlyJumpOffAllowance = .5f;
  public float lateJumpOffAllowance = .2f;
  
  public int scorePerSixteenth = 5;
  
  public int notesPerComboLevel  = 5;
  public int maxComboLevel = 5;
  public int bonusPerLife = 200;
  
  public float endlessMedMultiplier = 1.5f;
  public float endlessHardMultiplier = 2.75f;
  #endregion
  
  #region Private variables
  private List<int> livesLeftPerPhrase = new List<int>();
  private Queue<ScoreSign> scoreSignCache = new Queue<ScoreSign>();
  static int score;
  static int savedScore;
  
  private Metronome metronome;
  
  /// <summary>
  /// Ticks of the held note still to pay and the metronome time of the next; zeroing the count
  /// stops the payout.
  /// </summary>
  private int sixteenthsRemaining;
  private float nextSixteenth;
  private int comboCount;
  private float lastJumpOn;
  #endregion
  
  #region Public static properties
  public static int lives {
    get;
    private set;
  }
  
  public static int comboLevel {
    get;
    private set;
  }
  #endregion
  
  #region Unity methods
  private void OnLevelWasLoaded ()
  {
    lives = startLives;
    score = 0;
    savedScore = 0;
    comboLevel = 1;
  }
  
  protected override void Awake ()
  {
    base.Awake ();
    
    lives = startLives;
    metronome = FindObjectOfType<Metronome>();
    comboLevel = 1;
    
    scoreSignCache.Enqueue(scoreSign);
  }
  
  protected override void Update ()
  {
    base.Update ();
    
    // Pays at most one tick per frame; if the metronome has run past several ticks, they are paid
    // out one per frame.
    if(sixteenthsRemaining > 0 && metronome.time > nextSixteenth)
    {
      AddScore(scorePerSixteenth);
      sixteenthsRemaining--;
      nextSixteenth += metronome.beatTime/4;
    }
  }
  
  public void SetGameMode(GameMode gameMode)
  {
    switch (gameMode) {
      case GameMode.Endless:
        hudRibbonEnd.gameObject.SetActive(false);
        lifePips.gameObject.SetActive(false);
        break;
      case GameMode.Practice:
        hudRibbonEnd.gameObject.SetActive(false);
        scoreRoot.SetActive(false);
        lifePips.transform.SetParent(scoreRoot.transform.parent, false);
        break;
    }
  }
  #endregion
  
  #region Public methods
  public void Jumped(float timeToNoteStart, NoteType noteType)
  {
    // Sixteenths for the note length, e.g. a note of 1 beat gives 4 ticks; the loop below skips
    // ticks already in the past for late jumps, and they are not scored.
    sixteenthsRemaining = (int) (4f*MusicalObject.NoteTypeToBeats(noteType));
    // The first tick lands a sixteenth after the note start; e.g. with beatTime 0.5 and a jump 0.1
    // s early, it falls 0.225 s from now.
    nextSixteenth = metronome.time + timeToNoteStart + metronome.beatTime/4;
    while (nextSixteenth < metronome.time) {
      nextSixteenth += metronome.beatTime/4;
      sixteenthsRemaining--;
    }
    lastJumpOn = Time.time;
    DebugExtras.Log("Scoreing jump at dist: " + timeToNoteStart);
    string signText;
    // Grades by absolute error. Within perfectTimeAllowance or goodTimeAllowance the combo grows
    // before scoring; any larger error resets the combo to 1 first, so those points are not
    // multiplied.
    float timeToNote = Mathf.Abs(timeToNoteStart);
    if (timeToNote <= perfectTimeAllowance) {
      AddToCombo();
      AddScore(perfectJumpOnScore);
      signText = "perfect!";
    }
    else if (timeToNote <= goodTimeAllowance) {
      AddToCombo();
      AddScore(goodJumpOnScore);
      signText = "good";
    }
    else {
      RemoveCombo();
      AddScore(jumpOnScore);
      signText = (timeToNoteStart < 0) ? "A BIT LATE!" : "A LITTLE EARLY!";
    }
    if (!string.IsNullOrEmpty(signText)) {
      ShowScoreSign(signText);
    }
  }
  
  public void JumpedOff(float timeToNoteEnd)
  {
    sixteenthsRemaining = 0;
    float timeToNote = Mathf.Abs(timeToNoteEnd);
    DebugExtras.Log("Jump off successful");
    if (timeToNote <= perfectTimeAllowance)
      AddScore(perfectJumpOffScore);
    else {
      if (timeToNote <= goodTimeAllowance)
        AddScore(goodJumpOffScore);
      else
        AddScore(jumpOffScore);
      
      // Timing signs for a jump-off appear only more than half a second after the last jump-on,
      // and a perfect jump-off shows none.
      if (Time.time - lastJumpOn > .5f)
      {
        ShowScoreSign((timeToNoteEnd < 0) ? "A LITTLE LATE!" : "A BIT EARLY!");
       }
    }
  }
  
  public void Swung (float timeFromNoteStart, NoteType noteType)
  {
    Jumped(timeFromNoteStart, noteType);
  }
  
  public void ShowScoreSign(string message, float forTime = 0)
  {
    ShowScoreSign(message, scoreSignHeight, scoreTextColor, forTime);
  }
  
  public void ShowScoreSign (string message, float atHeight, Color scoreSignColor, float forTime = 0)
  {
    ScoreSign sign;
    // The front of the queue is the least recently used sign. If even it is still active, a new
    // copy of the prefab is made; otherwise it is reused. Either way the sign goes to the back, so
    // the pool grows only while every sign is busy.
    if(scoreSignCache.Peek().gameObject.activeSelf)
    {
      sign = (ScoreSign)GameObject.Instantiate(scoreSign, transform.position + Vector3.up * atHeight, Quaternion.identity);
    }
    else
    {
      sign = scoreSignCache.Dequeue();
      sign.transform.position = transform.position + Vector3.up * atHeight;
    }

    scoreSignCache.Enqueue(sign);
    sign.gameObject.SetActive(true);
    sign.text = message;
    sign.color = scoreSignColor;
    
    // Zero leaves the sign's current lifeTime, which may be a value set by an earlier call.
    if (forTime > 0)
      sign.lifeTime = forTime;
    
    sign.Grow();
  }
  
  /// <summary>
  /// A symmetric window: with jumpOnTimeAllowance 0.3, -0.2 and 0.29 pass while 0.3 does not.
  /// </summary>
  public bool IsAtNoteOrRestStart(float timeToStart)
  {
    return Mathf.Abs(timeToStart) < jumpOnTimeAllowance;
  }

  /// <summary>
  /// Late by less than lateJumpOffAllowance; early by any amount while allowEarlyJumpOff is set,
  /// else by less than earlyJumpOffAllowance. For example, with 0.2 and 0.5 and early jump-off
  /// disallowed, 0.4 passes and -0.25 fails.
  /// </summary>
  public bool IsAtNoteOrRestEnd(float timeToEnd)
  {
    return (timeToEnd > -lateJumpOffAllowance) && (allowEarlyJumpOff || timeToEnd < earlyJumpOffAllowance);
  }

  public void ResetScore(float resetTime)
  {
    RemoveCombo();
    StartCoroutine( _ResetScore(resetTime) );
  }

  /// <summary>
  /// Rolls score back to the last phrase-end value and counts the displayed number down to it over
  /// resetTime.
  /// </summary>
  private IEnumerator _ResetScore (float resetTime)
  {
    sixteenthsRemaining = 0;
    int startScore = score;
    score = savedScore;
    
    yield return StartCoroutine(LerpValue(startScore, score, resetTime, f => { scoreText.text = ((int)f).ToString("N0"); }));
    scoreText.text = score.ToString("N0");
  }

  public static bool TryUseLife()
  {
    // Decrements even with none left. From 1 life, the first call returns true leaving 0, and the
    // next returns false leaving -1, which the final bonus clamps to 0.
    int lifeLeft = --lives;
    if(lifeLeft >= 0)
    {
      instance.lifePips.SetFilledPips(lives);
      return true;
    }
    else
    {
      return false;
    }
  }

  public static void OnPhraseEnd()
  {
    // Locks in the score for later rollbacks, records the lives that remained, then refills them
    // for the next phrase.
    savedScore = score;
    
    instance.livesLeftPerPhrase.Add(lives);
    lives = instance.startLives;
    instance.lifePips.SetFilledPips(lives);
  }

  public int[] GetLivesPerPhrase()
  {
    return livesLeftPerPhrase.ToArray();
  }

  //returns score after bonus has been applied
  public int GetFinalScore()
  {
    // Endless scores take a difficulty multiplier instead of life bonuses; a difficulty above 2
    // falls through to the bonus sum.
    if (RhythmMaster.gameMode == GameMode.Endless) {
      if (RhythmMaster.curDifficulty <= 0)
        return score;
      else if (RhythmMaster.curDifficulty <= 1)
        return (int)(score * endlessMedMultiplier);
      else if (RhythmMaster.curDifficulty <= 2)
        return (int)(score * endlessHardMultiplier);
    }

    int returnScore = score;

    foreach (int lives in livesLeftPerPhrase) 
    {
      // For example, phrases ending with 3, 0 and -1 lives at bonusPerLife 200 add 600.
      returnScore += Mathf.Max(0, lives) * bonusPerLife;
    }

    return returnScore;
  }
  #endregion
  
  #region Private methods
  private void AddScore (int scoreToAdd)
  {
    score += scoreToAdd * comboLevel;
    scoreText.text = score.ToString("N0");
  }
  
  private void AddToCombo ()
  {
    comboCount++;
    // The level is count/notesPerComboLevel + 1; e.g. with 5 per level, the 5th graded jump in a
    // row gives level 2. Once comboLevel equals maxComboLevel it stays there.
    int curComboLevel = comboCount/notesPerComboLevel + 1;
    if (comboLevel != curComboLevel && comboLevel != maxComboLevel) {
      comboLevel = curComboLevel;
      ShowScoreSign("combo up!", scoreSignHeight - 0.5f, comboTextColour);
      comboText.text = "x"  + comboLevel;
    }
  }
  
  private void RemoveCombo ()
  {
    comboCount = 0;
    comboLevel = 1;
    comboText.text = string.Empty;
  }
  #endregion
}
