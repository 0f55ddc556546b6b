/*
 * Takes a still copy of the camera image on a flash and draws it over the screen while it fades.
 * OnRenderImage keeps rTex at the source size. When blend is over 0.1 and no flash is running, it
 * blits the source through the material into rTex once and sets inWork. Update fades blend, and
 * once blend falls below 0.001 it clears inWork so the next flash takes a fresh copy.
 */
using UnityEngine;
using System.Collections;

[RequireComponent (typeof(Camera))]

public class CamScreenFlash : ImageEffectBase 
{
	public Color flashColor = Color.gray;
	public bool inWork = true;
	public Texture2D backgroundTex;
	public float blend;

	public float sTime = 0.5f;
	private float curvel = 1;
	
	public RenderTexture rTex;
	
	void Awake()
	{
		material.SetTexture("_bgrTex", backgroundTex);
	}
	
	void OnDestroy()
	{
		Destroy(rTex);
	}
	
	#region flash
	
	public void flash()
	{
		blend = 1;
	}
	
	public void flash(float startAlpha)
	{
		blend = startAlpha;
	}
	
	public void flash(float startAlpha, float length)
	{
		sTime = length;
		blend = startAlpha;
	}
	
	private IEnumerator doFlash(float startAlpha, float length)
	{
		yield return new WaitForEndOfFrame();
		sTime = length;
		blend = startAlpha;
	}

	#endregion

	#region flash mit kopie der Kamera
			

	void Update()
	{
		if(blend>0.001)
		{
			flashColor.a = blend;
			blend = Mathf.SmoothDamp(blend, 0 ,ref curvel , sTime* Mathf.Min(1,blend));

			material.color = flashColor;
			material.SetColor("_Emission",flashColor);
		
		}
		else
			inWork = false;

	}


	void OnRenderImage(RenderTexture source,RenderTexture destination)
	{
		// A size change, for example after a window resize, rebuilds rTex.
		if(rTex == null || rTex.width != source.width || rTex.height != source.height)
		{
			DestroyImmediate(rTex);
			rTex = new RenderTexture(source.width,source.height,0);
			Graphics.Blit(source,rTex);
		}
		// A flash started at 0.1 or below while idle takes no copy and so draws nothing, because
		// OnGUI also requires inWork.
		if(blend>0.1f && !inWork)
		{

			Graphics.Blit(source,rTex,material); // kopiert die kamerawerte plus shader anweden
			material.SetTexture("_MainTex",rTex);
			
			inWork = true;
		
		}
		// The camera image itself goes on unchanged; the frozen copy is drawn over it in OnGUI.
		Graphics.Blit(source,destination);

	}

	void OnGUI()
	{
		if (Event.current.type != EventType.Repaint) {
			return;
		}
		
		if (!base.enabled || !inWork || rTex == null) {
			return;
		}
		GUI.depth = 3;

		Graphics.DrawTexture(new Rect(0, 0, Screen.width , Screen.height ), rTex,material);
	}
	#endregion
	
}
