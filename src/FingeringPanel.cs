/*
 * Base for panels that display a note's fingerings: SetNote clears the previous display, then
 * hands the asset's fingerings for the note to the subclass.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public abstract class FingeringPanel : BehaviourBase 
{

    public FingeringAsset fingeringInfo;

    protected abstract void ShowFingerings(IList<NoteFingering> fingerings);
    protected abstract void ClearFingerings();

    public void SetNote(OctavedNote octavedNote)
    {
        ClearFingerings();

        ShowFingerings(fingeringInfo.GetFingerings(octavedNote));
    }

}
