/// <summary>
/// Awards one star per threshold the score reaches, stopping at the first one missed: with
/// thresholds {100, 200}, a score of 150 earns 1.
/// </summary>
public class RhythmUnit : Unit {
  public RhythmMaster.RhythmLevel level;
  public int[] starScoreThresholds;

  public override int GetStarsEarned(int forScore) {
    for (int n = 0; n < starScoreThresholds.Length; ++n) {
      if (forScore < starScoreThresholds[n]) {
        return n;
      }
    }
    return starScoreThresholds.Length;
  }
}
