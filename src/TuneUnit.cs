/// <summary>
/// Tune unit that never awards stars and prints as title-key-speed, for example "Reel-D-Slow".
/// </summary>
public class TuneUnit : Unit {
  public int bpm;
  public string trackDirectory;
  public string title;
  public string speed;
  public string key;

  public override int GetStarsEarned(int forScore) {
    return 0;
  }

  public override string ToString() {
    return title + "-" + key + "-" + speed;
  }
}
