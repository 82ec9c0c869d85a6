/*
 * Marks each fingering on a string diagram by moving a highlight image. The first fingering uses
 * the existing highlight; others get clones, which are destroyed on the next clear.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class StringPanel : FingeringPanel {

    public Image baseHighlight;
    public float[] stringXs;
    public float[] positionYs;
    List<Image> altHighlights = new List<Image>();

    protected override void ShowFingerings(IList<NoteFingering> fingerings)
    {
        for (int i = 0; i < fingerings.Count; i++)
        {
            Image hi;
            if (i == 0)
            {
                hi = baseHighlight;
            }
            else
            {
                Image newAlt = Instantiate(baseHighlight);
                newAlt.rectTransform.SetParent(baseHighlight.transform.parent, false);
                // Clones go first among their siblings, so they render behind the other children.
                newAlt.rectTransform.SetAsFirstSibling();
                altHighlights.Add(newAlt);
                hi = newAlt;
            }

            RectTransform rt = hi.rectTransform;
            // stringIndex is read 1-based and positionIndex 0-based. Both anchors are set to the
            // same normalized point and anchoredPosition is zeroed, which places the highlight's
            // pivot exactly at that point.
            Vector2 apos = new Vector2(stringXs[fingerings[i].stringIndex - 1], positionYs[fingerings[i].positionIndex]);
            hi.rectTransform.anchorMax = apos;
            rt.anchorMin = apos;
            Debug.Log("stringsX" + stringXs[fingerings[i].stringIndex - 1]);
            hi.rectTransform.anchoredPosition = Vector2.zero;
        }
    }

    protected override void ClearFingerings()
    {
        foreach (Image hi in altHighlights)
        {
            Destroy(hi.gameObject);
        }
        altHighlights.Clear();
    }

}
