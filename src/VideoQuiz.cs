using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

#if DEBUG
using UnityEngine.Assertions;
#endif

public class VideoQuiz : BehaviourBase
{
    public QuizAnswer quizAnswerPrefab;

    public RectTransform answerListRoot;
    public Text questionText;
    public Text resultText;

    public Button okButton;

    VideoUnit unit;

    List<bool> results = new List<bool>();

    int curCorrectIndex = -1;

    List<QuizAnswer> answers = new List<QuizAnswer>();

    protected override void Awake()
    {
        base.Awake();
        okButton.onClick.AddListener(OnOKButton);
        
    }

    public void ShowQuiz(VideoUnit forUnit)
    {
        gameObject.SetActive(true);
        unit = forUnit;
        results.Clear();

        ShowQuestion();
    }

    void ShowQuestion()
    {
        if (results.Count == unit.questions.Length)
        {
            CompleteQuiz();
            return;
        }

        foreach (var answer in answers)
        {
            Destroy(answer.gameObject);
        }
        answers.Clear();
        resultText.gameObject.SetActive(false);
        okButton.gameObject.SetActive(false);

        VideoUnit.VideoQuestion q = unit.questions[results.Count];

        questionText.text = q.question;

        curCorrectIndex = Random.Range(0, q.incorrectAnswers.Length + 1);

        for (int i = 0; i < q.incorrectAnswers.Length + 1; i++)
        {
            string answerText;
            if (i == curCorrectIndex)
            {
                answerText = q.correctAnswer;
            }
            else if (i < curCorrectIndex)
            {
                answerText = q.incorrectAnswers[i];
            }
            else
            {
                answerText = q.incorrectAnswers[i - 1];
            }
            var answer = (QuizAnswer)Instantiate(quizAnswerPrefab, transform.position, Quaternion.identity);
            answer.ShowAnswer(answerText);
            answer.transform.SetParent(answerListRoot, false);
            answer.transform.SetZPos(0, Space.Self);
            answers.Add(answer);
            int answerIndex = i;
            answer.GetComponent<Button>().onClick.AddListener(() => OnAnswerButton(answerIndex));
        }

        resultText.transform.SetAsLastSibling();
        okButton.transform.SetAsLastSibling();

    }

    void CompleteQuiz()
    {
        int rating = 0;
        foreach (bool result in results)
        {
            if (result)
            {
                rating++;
            }
        }
        rating = Mathf.Min(2, rating);
        PlayerControl.UnitComplete(unit, rating);
        CurriculumScreen screen = FindObjectOfType<CurriculumScreen>();
        screen.gameObject.SetActive(false);
        screen.gameObject.SetActive(true);
        screen.Init();

        gameObject.SetActive(false);

    }

    void OnAnswerButton(int answerIndex)
    {
        if (curCorrectIndex >= 0)
        {
            if (answerIndex == curCorrectIndex)
            {
                resultText.text = "Well Done!";
                results.Add(true);
            }
            else
            {
                resultText.text = "Sorry, Not Quite Right";
                results.Add(false);
            }
            for (int i = 0; i < answers.Count; i++)
            {
                if (i != answerIndex)
                {
                    answers[i].GetComponent<Button>().interactable = false;
                }
                answers[i].ShowResult(i == curCorrectIndex);
            }
            resultText.gameObject.SetActive(true);
            okButton.gameObject.SetActive(true);
            curCorrectIndex = -1;
        }
    }

    void OnOKButton()
    {
        ShowQuestion();
    }

}
