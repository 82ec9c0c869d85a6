/*
 * A camera image effect that also runs in edit mode. OnRenderImage builds the material the first
 * time, then updates the scale and an ever-growing offset and blits source to dest through it.
 * OnDisable destroys the material, so enabling the effect again rebuilds it.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class VCRWarp : MonoBehaviour {
	public Texture vcrWarpMap;
	public Shader vcrWarpShader;
	
	private Material vcrWarpMat;
	private float warpOffset = 0;
	
	public float moveWarpTime = 15;
	public float warpScale = 5.0f;

	void OnEnable () {
		// Asks the camera to render a depth-and-normals texture.
		camera.depthTextureMode = DepthTextureMode.DepthNormals;
	}
	
	void OnDisable () {
	
		if (vcrWarpMat) {
			DestroyImmediate (vcrWarpMat);
		}
	
		StopAllCoroutines ();
	
	}
		
	void OnRenderImage (RenderTexture source, RenderTexture dest) {
		if (vcrWarpMat == null) {
	    	vcrWarpMat = new Material(vcrWarpShader);
	  		vcrWarpMat.SetTexture ("_WarpMap", vcrWarpMap);
		}
		vcrWarpMat.SetFloat ("_WarpScale", warpScale);
		
		// The offset grows by 1/(2 × moveWarpTime) per second: with 15, thirty seconds add 1.0.
		warpOffset += ((Time.deltaTime/moveWarpTime)/2);
		vcrWarpMat.SetFloat ("_WarpOffset", warpOffset);

		Graphics.Blit (source, dest, vcrWarpMat);
	}
}
