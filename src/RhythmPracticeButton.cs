using UnityEngine;
using UnityEngine.UI;

#if DEBUG
    using UnityEngine.Assertions;
#endif

public class RhythmPracticeButton : BehaviourBase
{

    public Text indexText;
    public Image initNoteImage;
    public NoteConfig noteConfig;

    
    [HideInInspector]
    public RhythmUnit rhythmUnit;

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

    public void ShowLevel(RhythmUnit unit, int index)
    {
        rhythmUnit = unit;
        indexText.text = index.ToString();

        var notes = unit.level.GetNoteTypes();
        for (int i = 0; i < notes.Count; i++)
        {
            Image noteImage;
            if (i > 0)
            {
                noteImage = (Image)Instantiate(initNoteImage);
                noteImage.transform.SetParent(initNoteImage.transform.parent, false);
                noteImage.transform.localScale = Vector3.one;
            }
            else
            {
                noteImage = initNoteImage;
            }
            noteImage.sprite = noteConfig.GetNoteDisplayInfo(notes[i]).sprite;
        }
    }
}
