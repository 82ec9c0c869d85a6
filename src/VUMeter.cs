using UnityEngine;




#if DEBUG
    using UnityEngine.Assertions;
#endif
public class VUMeter : BehaviourBase
{
    
    public UnityEngine.UI.Image indicator;


    [MinMaxRange(-180, 180)]
    public MinMaxRangeFloat angleRange;
    public float minValue;
    public float maxValue;
    public float timeToZero = 2;
    public bool returnToZero = true;

   
    
    float targValue = 0.001f;
    float curValue = 0.001f;

    protected override void Awake()
    {
        base.Awake();
    }

    // Use this for initialization
    protected override void Start()
    {
        base.Start();
    }

    // Update is called once per frame
    protected override void Update()
    {
        base.Update();
        if (targValue > 0 && returnToZero)
        {
            targValue = Mathf.Max(0, targValue - Time.deltaTime / timeToZero);
        }
        curValue = Mathf.Lerp(curValue, targValue, Time.deltaTime * 4);
        indicator.rectTransform.localEulerAngles = new Vector3(0, 0, -angleRange.Lerp(curValue));
    }

    public void SetValue(float value)
    {
        targValue = (value - minValue) / (maxValue - minValue);
    }
}
