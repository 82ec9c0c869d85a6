/*
 * A floating text sign. Each Grow call scales it from 1 to maxSize, raises it by totalUpDrift and
 * fades it to transparent over lifeTime along a CircEaseIn curve, then deactivates it.
 * RunnerScorer treats that inactive state as free for reuse, so the sign is pooled rather than
 * destroyed.
 */
using UnityEngine;
using System.Collections;
using MathUtils;

public class ScoreSign : BehaviourBase
{	
  #region Public vars
  public float maxSize = 2;
  public float lifeTime = 0.7f;
  public float totalUpDrift = 1f;
  #endregion
  
  #region Public properties
  public string text {
    set {
      textmesh.text = value;
    }
  }
  
  public Color color {
    set {
      textmesh.color = value;
    }
  }
  #endregion
  
  #region Private variables
  private TextMesh textmesh;
  #endregion
  
  #region Unity methods
  protected override void Awake ()
  {
    base.Awake ();
    
    textmesh = GetComponent<TextMesh>();
    textmesh.renderer.sortingLayerName = "GUI";
  }
  #endregion
  
  #region Public methods
  public void Grow()
  {
    StartCoroutine( _Grow() );
  }
  #endregion
  
  #region Private methods
  private IEnumerator _Grow ()
  {
    // Scale and start height are reset per run because a reused sign keeps the size it ended at,
    // and its position is set anew by RunnerScorer before Grow.
    transform.localScale = Vector3.one;
    
    float startHeight = transform.localPosition.y;
    
    // The fade starts from the colour set before Grow, and each step overwrites textmesh.color.
    Color startColour = textmesh.color;
    Color endColour = textmesh.color;
    endColour.a = 0;
    
    yield return StartCoroutine( LerpFunctionRealTime(lifeTime, f => {
      transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * maxSize, f);
      transform.SetYPos(startHeight + f * totalUpDrift);
      textmesh.color = Color.Lerp(startColour, endColour, f);
    }, Easer.Equations.CircEaseIn));
    
    gameObject.SetActive(false);
  }
  #endregion
}
