/*
 * Shows a text message that grows toward maxSize scale while fading to clear. ShowMessage resets
 * scale and colour and restarts progress at 0. Update then advances progress by deltaTime over the
 * chosen lifetime through a circular ease-in, and stops once it reaches 1.
 */
using UnityEngine;
using UnityEngine.UI;
using MathUtils;

public class MessagePrompt : BehaviourBase
{
    private Text text;
    private Vector3 startScale;
    private Color startColour;
    private float thisLifeTime;

    public float maxSize = 2;
    public float lifeTime = 0.7f;

    /// <summary>
    /// Starts at 1, so nothing animates until ShowMessage is called.
    /// </summary>
    private float lifeAmount = 1;

    protected override void Awake()
    {
        base.Awake();

        text = GetComponent<Text>();
        startScale = transform.localScale;
        startColour = text.color;
    }

    protected override void Start()
    {
        base.Start();
    }

    protected override void Update()
    {
        base.Update();

        if(lifeAmount < 1.0f)
        {
            lifeAmount += Time.deltaTime / thisLifeTime;
            float amount = (float)Easer.CircEaseIn(lifeAmount);

            transform.localScale = Vector3.Lerp(startScale, Vector3.one * maxSize, amount);
            text.color = Color.Lerp(startColour, Color.clear, amount);
        }
    }

    public void ShowMessage(string message, float time = -1)
    {
        transform.localScale = startScale;
        text.color = startColour;
        text.text = message;

        lifeAmount = 0.0f;
        // A negative time means the default lifeTime is used, so ShowMessage("Go") lasts 0.7
        // seconds.
        thisLifeTime = time < 0 ? lifeTime : time;
    }

}
