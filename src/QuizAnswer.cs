using UnityEngine;
using UnityEngine.UI;

public class QuizAnswer : BehaviourBase
{
    public Text answerText;
    public Image rightMark;
    public Image wrongMark;

    public void ShowAnswer(string answer)
    {
        answerText.text = answer;
        rightMark.enabled = false;
        wrongMark.enabled = false;
    }

    /// <summary>
    /// Marks this answer as the right one or a wrong one.
    /// </summary>
    public void ShowResult(bool isRight)
    {
        rightMark.enabled = isRight;
        wrongMark.enabled = !isRight;
    }
}
