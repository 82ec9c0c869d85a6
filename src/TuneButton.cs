using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

#if DEBUG
using UnityEngine.Assertions;
#endif

public class TuneButton : BehaviourBase
{

    public Text nameText;
    public Text keyText;
    public GameObject baseTuneChoiceInfo;

    [HideInInspector]
    public TuneUnit[] tunes;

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
    }

    public void ShowTunes(IList<TuneUnit> tunes)
    {
        this.tunes = new TuneUnit[tunes.Count];
        tunes.CopyTo(this.tunes, 0);
        nameText.text = tunes[0].title.GetDisplayString();
        keyText.text = tunes[0].key.GetDisplayString();
        
        for (int i = 0; i < tunes.Count; i++)
        {
            GameObject tuneInfo;
            if (i == 0)
            {
                tuneInfo = baseTuneChoiceInfo;
            }
            else
            {
                tuneInfo = (GameObject)Instantiate(baseTuneChoiceInfo);
                tuneInfo.transform.SetParent(baseTuneChoiceInfo.transform.parent, false);
            }
            tuneInfo.GetComponentInChildren<Text>().text = tunes[i].speed.GetDisplayString();
            tuneInfo.GetComponentInChildren<Image>().enabled = PlayerControl.HasSongBeenRecorded(tunes[i]);
        }
    }
}
