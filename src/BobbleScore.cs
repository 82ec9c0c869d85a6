/*
 * Keeps a running score and adds fixed points for each popped or dropped ball. Each award shows a
 * sign with the points at that ball's position. Every change rewrites the score text.
 */
using UnityEngine;
using UnityEngine.UI;

public class BobbleScore : BehaviourBase {
    public Text scoreLabel;
    public Text scoreField;
    public ScoreSign scoreSignPrefab;
    public float diffMultiplier = 1.75f;

    public int popScore = 100;
    public int dropScore = 200;

    public int score {get; private set;}

    protected override void Awake() {
        base.Awake();
    }

    // Use this for initialization
    protected override void Start () {
        base.Start();
    }

    // Update is called once per frame
    protected override void Update () {
        base.Update();
    }

    /// <summary>
    /// Adds a score brought from elsewhere onto the current total rather than replacing it.
    /// </summary>
    public void CarryoverScore(int lastScore) {
        score += lastScore;
        RefreshDisplay();
    }

    public void ScorePop(Bobble atBobble) {
        ShowScoreSign(atBobble.transform.position, "+" + popScore);
        AddToScore(popScore);
    }

    public void ScoreDrop(Bobble atBobble) {
        ShowScoreSign(atBobble.transform.position, "+" + dropScore);
        AddToScore(dropScore);
    }

    #region manual calls
    public void AddToScore(int toAdd) {
        score += toAdd;
        RefreshDisplay();
    }
    #endregion

    void ShowScoreSign(Vector3 atPos, string text) {
        var scoreSign = (ScoreSign)Instantiate(scoreSignPrefab, atPos, Quaternion.identity);
        scoreSign.text = text;
        scoreSign.Grow();
    }

    void RefreshDisplay() {
        // N0 formats with group separators and no decimals, so 12345 shows as 12,345 in an English
        // culture.
        scoreField.text = score.ToString("N0");
    }
}
