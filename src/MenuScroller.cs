/*
 * Slides UI panels sideways by animating their anchors, while layers of background images scroll
 * at their own speeds and wrap around. DoScroll starts one coroutine for the whole scroll. That
 * coroutine moves outgoing panels one screen width, brings incoming panels in from the opposite
 * side to x 0, scrolls every background group, and after scrollTime clears isScrolling and runs
 * the optional callback. Anchor x values are fractions of the parent width, so 1.0 is one full
 * screen, and a request made while a scroll is running is dropped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using MathUtils;

public class MenuScroller : BehaviourBase
{
    /// <summary>
    /// One background layer: speedRatio scales how far its images move in one scroll, and sprites
    /// is the pool a wrapped image draws its new sprite from.
    /// </summary>
    [System.Serializable]
    public struct ScrollGroup
    {
        public float speedRatio;
        public Image[] images;
        public Sprite[] sprites;
    }

    public float scrollTime;
    public Easer.Equations easeType;
    public ScrollGroup[] bgRuins;

    public bool isScrolling
    {
        get;
        private set;
    }

    protected override void Awake()
    {
        base.Awake();

        foreach (ScrollGroup group in bgRuins)
        {
            for (int i = 0; i < group.images.Length; i++)
            {
                // Image i covers anchor x from i-1 to i, so three images cover -1..0, 0..1 and
                // 1..2, a strip three screens wide that ScrollRuin wraps with its 3.0 offset.
                group.images[i].rectTransform.anchorMin = new Vector2(i - 1, 0.0f);
                group.images[i].rectTransform.anchorMax = new Vector2(i, 1.0f);
            }
        }
    }
    
    public void DoScroll(IEnumerable<RectTransform> toScrollOff, IEnumerable<RectTransform> toScrollOn, bool isLeft, System.Action finishedFunction = null)
    {
        // The "this != null" test uses Unity's destroyed-object check, so no coroutine is started
        // on a destroyed component.
        if (!isScrolling && this != null) 
        {
            StartCoroutine(_DoScroll(toScrollOff, toScrollOn, isLeft, finishedFunction));
        }
    }

    private IEnumerator _DoScroll(IEnumerable<RectTransform> toScrollOff, IEnumerable<RectTransform> toScrollOn, bool isLeft, System.Action finishedFunction)
    {
        // Set before any lerp starts, so a second DoScroll in the same frame is rejected.
        isScrolling = true;

        foreach(RectTransform scrollOff in toScrollOff)
        {
            // Each outgoing panel moves one screen from wherever it currently starts: left when
            // isLeft, right otherwise.
            ScrollObject(scrollOff, scrollOff.anchorMin.x, scrollOff.anchorMin.x + (isLeft ? -1 : 1));
        }

        foreach (RectTransform scrollOn in toScrollOn)
        {
            Vector2 anchorOffset = scrollOn.anchorMax - scrollOn.anchorMin;
            // The incoming panel jumps just off screen on the side opposite the motion, keeping
            // its width through anchorOffset, and is then lerped from there to x 0.
            scrollOn.anchorMin = new Vector2(isLeft ? 1 : -1, scrollOn.anchorMin.y);
            scrollOn.anchorMax = scrollOn.anchorMin + anchorOffset;
            ScrollObject(scrollOn, isLeft ? 1 : -1, 0);
        }

        foreach(ScrollGroup scrollGroup in bgRuins)
        {
            ScrollRuin(scrollGroup, isLeft);
        }

        // Every lerp above was given scrollTime as its duration, so this wait lines the flag reset
        // and callback up with them.
        yield return new WaitForSeconds(scrollTime);
        isScrolling = false;

        if (finishedFunction != null)
        {
            finishedFunction();
        }
    }

    private void ScrollObject(RectTransform toScroll, float fromX, float toX)
    {
        // Only anchor x changes; y and the anchor width are captured here so anchorMax follows
        // anchorMin and the size stays the same.
        Vector2 startAnchor = toScroll.anchorMin;
        Vector2 anchorOffset = toScroll.anchorMax - toScroll.anchorMin;
        StartCoroutine(LerpValue(fromX, toX, scrollTime, (x =>
        {
            toScroll.anchorMin = new Vector2(x, startAnchor.y);
            toScroll.anchorMax = toScroll.anchorMin + anchorOffset;
        }), null, false, easeType));
    }

    private void ScrollRuin(ScrollGroup scrollGroup, bool isLeft)
    {
        foreach(Image ruin in scrollGroup.images)
        {
            Vector2 startAnchor = ruin.rectTransform.anchorMin;
            Vector2 anchorOffset = ruin.rectTransform.anchorMax - ruin.rectTransform.anchorMin;

            // Each image gets its own copy of startAnchor in its closure, so a wrap changes that
            // image's base for the rest of its lerp.
            Image scrolling = ruin;
            StartCoroutine(LerpFunctionRealTime(scrollTime, (amount => 
            {
                if(isLeft)
                {
                  // Moving left, an image whose base x has passed -1.5 jumps 3.0 to the far end of
                  // the strip and takes a random sprite; for example -1.6 becomes 1.4.
                  if (startAnchor.x < -1.5f)
                  {
                      startAnchor.x += 3.0f;
                      scrolling.sprite = scrollGroup.sprites.RandomElement();
                  }
                }
                else
                {
                    if (startAnchor.x > 1.5f)
                    {
                        startAnchor.x -= 3.0f;
                        scrolling.sprite = scrollGroup.sprites.RandomElement();
                    }
                }

                // If amount reaches 1 at the end, an image with speedRatio 0.5 starting at x 0
                // ends at -0.5 when scrolling left and at 0.5 when scrolling right.
                float toApply = scrollGroup.speedRatio * amount * (isLeft ? -1.0f : 1.0f);
                scrolling.rectTransform.anchorMin = startAnchor + Vector2.right * toApply;
                scrolling.rectTransform.anchorMax = scrolling.rectTransform.anchorMin + anchorOffset;
            }), easeType));           
        }
    }

}
