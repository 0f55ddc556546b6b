/*
 * Draws an overlay image in OnGUI at the corner or centre chosen by dir, scaled by Scale and
 * shifted by Offset times scale, and blits an underlay image before the camera renders. Both are
 * drawn only while ready is true. initialize waits for the end of the frame before working out the
 * size and position, and it runs again when the overlay changes or, in the editor, when the
 * component is enabled.
 */
using UnityEngine;
using System.Collections;

[ExecuteInEditMode()]

public class CamImage : MonoBehaviour 
{
	public Texture overlayImage;
	public Texture underlayImage;
	
	public Texture OverlayImage
	{ 
		get{ return overlayImage;}
		set{
			overlayImage = value;
			StartCoroutine(initialize());
		} 
	}

	public Texture UnderlayImage
	{ 
		get{ return underlayImage;}
		set{
			// With an underlay the camera clears only depth, so the image blitted in OnPreRender
			// stays under the scene. Without one it clears to a solid color.
			underlayImage = value;
			if(value == null) 
				camera.clearFlags = CameraClearFlags.SolidColor;
			else
				camera.clearFlags = CameraClearFlags.Depth ;
		} 
	}

	private Material underlayMat;
	private Material mat;

	private float xPos;
	private float yPos;
	private Vector2 imgDim;
	public Direction dir;
	
	private float scale = 1;
	public Vector2 Offset = Vector2.zero;
	private Vector2 offset = Vector2.zero;
	private Camera cam;
	public bool ready = false;

	public float Scale
	{
		get{ return scale;}
		set{ scale = value;setOverlayImgScale(value);offset = Offset * scale;setDirection();}
	}

	void Awake ()
	{
		underlayMat =new Material(Shader.Find("Diffuse"));
		
		StartCoroutine(initialize());
		mat = new Material(Shader.Find("VertexLit"));
	}

	public IEnumerator initialize()
	{
		yield return new WaitForEndOfFrame();
		if(underlayImage!=null && camera.clearFlags!= CameraClearFlags.Depth)
		{
			Debug.Log("!!!!!!!!!!!! underlayImage !!!!!!!!!!!!!!!");
		}
		if(overlayImage!=null)
		{	
			yield return new WaitForEndOfFrame();
			setOverlayImgScale(scale);
			offset = Offset * scale;
			
			setDirection();
		}
	}

	void OnEnable()
	{
		if(Application.isEditor)
		{
			StartCoroutine(initialize());
		}
	}

	void setOverlayImgScale(float scale)
	{
		// For example, a 200x100 image at scale 0.5 gives imgDim 100x50.
		imgDim =  new Vector2(overlayImage.width,overlayImage.height)*scale;
	}
	
	public enum Direction
	{
		TopLeft,
		TopRight,
		BottonLeft,
		BottonRight,
		Centred
	}

	/// <summary>
	/// Uses imgDim, so it must run after setOverlayImgScale. On a 1280x720 screen with imgDim
	/// 100x50, BottonRight gives (1180,670) and Centred gives (590,335). The position is only
	/// recomputed through initialize or Scale.
	/// </summary>
	public void setDirection()
	{
		switch(dir)
		{
			case Direction.TopLeft:
			xPos = 0;
			yPos = 0;
			break;
			
			case Direction.TopRight:
			xPos = Screen.width-imgDim.x;
			yPos = 0;
			break;
			
			case Direction.BottonLeft:
			xPos = 0;
			yPos = Screen.height-imgDim.y;
			break;
			
			case Direction.BottonRight:
			xPos = Screen.width-imgDim.x;
			yPos = Screen.height-imgDim.y;
			break;
			
			case Direction.Centred:
			xPos = (Screen.width-imgDim.x)/2;
			yPos = (Screen.height-imgDim.y)/2;
			break;
		}

	}
	void OnPreRender()
	{
		if(underlayImage!=null && ready)
			Graphics.Blit(underlayImage,null,underlayMat);

	}

	void OnGUI()
	{

		if(!ready) return;


		if(overlayImage!=null && Event.current.type.Equals(EventType.Repaint)) 
		{

			GUI.DrawTexture(new Rect(xPos+offset.x, yPos+offset.y, imgDim.x, imgDim.y),overlayImage,ScaleMode.ScaleAndCrop,true);
		
		}
	}
}
