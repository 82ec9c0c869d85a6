/*
 * Shows each fingering as font text, with an "or" separator between entries. The first fingering
 * reuses the existing text object, and later ones are cloned into the list root. Clones are
 * tracked so the next clear destroys them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class FontPanel : FingeringPanel {

    public RectTransform fingeringText;
    public LayoutGroup fingeringListRoot;
    public Text alternateOrText;

    List<RectTransform> altObjs = new List<RectTransform>();

    protected override void ShowFingerings(IList<NoteFingering> fingerings)
    {
        for (int i = 0; i < fingerings.Count; i++)
        {
			DebugExtras.Log("Showing fingering " + fingerings[i].fontString);
            Text fText;
            // For three fingerings, entry 0 fills the original text. Entry 1 shows the original
            // separator and adds a cloned text. Entry 2 adds a cloned separator and text, leaving
            // three objects in altObjs.
            if (i == 0)
            {
                fText = fingeringText.GetComponentInChildren<Text>();
            }
            else
            {
                //add an alternate
                if (i == 1)
                {
                    alternateOrText.gameObject.SetActive(true);
                }
                else
                {
                    Text newAlt = Instantiate(alternateOrText);
                    newAlt.transform.SetParent(fingeringListRoot.transform, false);
                    altObjs.Add(newAlt.rectTransform);
                }

                RectTransform newFinger = Instantiate(fingeringText);
                newFinger.SetParent(fingeringListRoot.transform, false);
                altObjs.Add(newFinger);
                fText = newFinger.GetComponentInChildren<Text>();
            }
            fText.text = fingerings[i].fontString;
        }
    }

    protected override void ClearFingerings()
    {
        foreach(RectTransform rt in altObjs)
        {
            Destroy(rt.gameObject);
        }
        altObjs.Clear();
        // The original separator is hidden rather than destroyed so later calls can reuse it.
        alternateOrText.gameObject.SetActive(false);
    }

}
