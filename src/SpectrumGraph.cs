/*
 * Draws a spectrum as a line through the attached LineRenderer.
 */
using UnityEngine;

public class SpectrumGraph : BehaviourBase {

	LineRenderer lineRenderer;

	public float xSize = 2f;
	public float ySize = 1f;

	protected override void Awake() {
		base.Awake();

		lineRenderer = GetComponent<LineRenderer>();
	}

	// Use this for initialization
	protected override void Start () {
		base.Start();
	}
	
	// Update is called once per frame
	protected override void Update () {
		base.Update();
	}

	/// <summary>
	/// Point i sits at x = i / length * xSize and y = value * ySize; e.g. 4 bins with xSize 2 give
	/// x values 0, 0.5, 1 and 1.5, so the line stops short of xSize.
	/// </summary>
	public void ShowSpectrum( float[] spectrum ) {
		lineRenderer.SetVertexCount( spectrum.Length );
		for( int i = 0; i < spectrum.Length; i++ ) {
			lineRenderer.SetPosition( i, new Vector2( ( (float)i / spectrum.Length ) * xSize, spectrum[i] * ySize ) );
		}
	}
}
