/*
 * Shows a text popup that grows from its starting scale to a uniform maxSize and fades to clear,
 * eased by CircEaseIn, over the given time or lifeTime. ShowMessage restores the starting scale
 * and colour first, so a message can be restarted at any time.
 */
using UnityEngine;

public class RhythmMessage : BehaviourBase {

    private TextMesh textmesh;

    public float maxSize = 2f;
    public float lifeTime = 0.7f;

    /// <summary>
    /// Starting at 1 keeps Update idle until ShowMessage. Each frame adds deltaTime divided by
    /// thisLifeTime, so with the default 0.7 the animation takes about 0.7 seconds.
    /// </summary>
    private float lifeAmount = 1f;

    Vector3 startScale;

    Color startColour;

    float thisLifeTime;

    protected override void Awake() {
        base.Awake();
        textmesh = GetComponent<TextMesh>();
        textmesh.renderer.sortingLayerName = "GUI";

        startScale = transform.localScale;
        startColour = textmesh.color;
	}
	
	protected override void Start () {
        base.Start();
	}
	
	protected override void Update () {
        base.Update();

        if(lifeAmount < 1f)
        {
            lifeAmount += Time.deltaTime/thisLifeTime;
            float propDone = (float)MathUtils.Easer.CircEaseIn(lifeAmount);

            transform.localScale = Vector3.Lerp(startScale, Vector3.one * maxSize, propDone);
            textmesh.color = Color.Lerp(startColour, Color.clear, propDone);
        }
	}

    public void ShowMessage(string message, float time = -1f)
    {
        transform.localScale = startScale;
        textmesh.color = startColour;
        textmesh.text = message;
        lifeAmount = 0f;
        thisLifeTime = (time < 0f ? lifeTime : time);
    }

}
