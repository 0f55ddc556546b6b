using UnityEngine;

/// <summary>
/// Adjusts the main camera's far plane with frame time: it grows when frames are faster than
/// maxdeltatime and shrinks when they are slower. A second camera behind it renders the range
/// beyond.
/// </summary>
public class MB_CAM_LOD_1 : MonoBehaviour
{
	float maxdeltatime		= 0.0667f;
	float minLodDist		= 30f;
	float maxLodDist 		= 1350f;
	
  	private RenderTexture renderTexture=null;
	  	
  	private GameObject shaderCamera;

	private bool lodOff;
	private Camera mainCam;
	private float vel;

	public void setPerformance(int i)
	{
		lodOff =false;
		switch(i)
		{
			case 1:
				minLodDist		= 60f;
				maxdeltatime 	= 0.06666667f;
				break;
		}
	}
	void Update()
	{
		if(lodOff)	return;
		// Adjustment happens only while the view is moving: on keys, scroll or auto-rotate.
		if(Input.anyKey 
						|| Input.GetAxis("Mouse ScrollWheel") != 0f
						|| FPSWalker.doAutoRotate)
			{
				if(mainCam==null) mainCam=FPSWalker.mainCam;
				
				float f = maxdeltatime - Time.deltaTime;

				// Example: at a 0.05 s frame time, f = 0.0167, so the far plane grows by about
				// 8.3% toward the target. At 0.1 s it shrinks by about 16.7%.
				f = mainCam.farClipPlane 
						* (1.0f + (Mathf.Sign(f)*(Mathf.Abs(f*5f))));

				f = Mathf.Max(f , minLodDist);
						
				// The current distance is capped at maxLodDist before smoothing toward the target
				// over about 0.1 s.
				mainCam.farClipPlane =
		   				Mathf.SmoothDamp(
		       					Mathf.Min(maxLodDist,mainCam.far),
		       					f
				          			,ref vel, .1f);

			}
			
	}
	private int cullingMask;
	
	  void Awake()
	  {
		cullingMask = 53267;
	  }
	  void OnDisable()
	  {
	    DestroyImmediate(shaderCamera);
	    camera.clearFlags = CameraClearFlags.SolidColor;
	    camera.farClipPlane = 650;
	  }
	  void OnEnable()
	  {
	    
	    camera.farClipPlane = 20f;
	  }
	  
	  // This will be call on every Mono Behaviour which is attached to the Camera
	  void OnPreRender ()
	  {
		if(!enabled || !this.gameObject.active)	return;
	    // Make and setup shaderCamera
		if (!shaderCamera)
	    {
	      shaderCamera = new GameObject ("LOD Camera", typeof (Camera));
	      shaderCamera.camera.enabled = false;
	      shaderCamera.camera.depth = -3;
	      
	      // Parenting to this camera makes the helper move with it. The main camera then clears
	      // only depth, so the helper's image stays visible behind it.
	      shaderCamera.camera.transform.parent = camera.transform;
	      camera.clearFlags = CameraClearFlags.Depth;
	      
	      
	      Camera cam = shaderCamera.camera;
	      cam.CopyFrom(camera);
	      cam.enabled = false;
	      cam.camera.backgroundColor = new Color (1, 1, 1, 0);
	      cam.clearFlags = CameraClearFlags.SolidColor;
	      cam.cullingMask = cullingMask ;
	    }

		// Starts 2 units before the main far plane, so the two ranges overlap and leave no gap; it ends
		// at 650, or at the main far plane once that lies beyond.
		shaderCamera.camera.nearClipPlane = camera.farClipPlane - 2;		
		shaderCamera.camera.farClipPlane = Mathf.Max(650f, camera.farClipPlane);
		
	    // Render Shader substituted camera
	    shaderCamera.camera.Render();
	
	  }

}
