/*
 * Video unit with source ids and multiple-choice questions.
 */
using System;
using UnityEngine;

public class VideoUnit : Unit {
  public String title;
  public String vimeoID;
  public String hlsUrl;
  public VideoQuestion[] questions;

  public override int GetStarsEarned(int forScore) {
    // One star more than the score, capped at maxStars: score 2 with maxStars 3 gives min(3, 3) =
    // 3.
    return Mathf.Min(forScore + 1, maxStars);
  }

  [Serializable]
  public struct VideoQuestion {
    public String question;
    public String correctAnswer;
    public String[] incorrectAnswers;
  }
}
