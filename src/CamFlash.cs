/*
 * Draws a full-screen tinted texture over the GUI that fades out. Each flash overload sets blend,
 * and some also set the color or the duration. Update eases blend toward 0 with SmoothDamp and
 * writes it into the material's alpha, and OnGUI draws only while blend is above 0.001.
 */
using UnityEngine;
using System.Collections;

public class CamFlash : MonoBehaviour 
{
	public Color flashColor = Color.gray;
	public bool inWork = true;
	public Texture2D texture;
	public float blend;
	
	public float sTime = 0.5f;
	private float curvel = 1;
	private Material mat;

	void Awake()
	{
		mat  = new Material(Shader.Find("FX/camFlash"));
		if(texture==null)
			texture = Resources.Load("16pixWhite",typeof(Texture2D)) as Texture2D;
		mat.mainTexture = texture;
	}
	
	void OnDestroy()
	{
		Destroy(mat);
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
	
	public void flash(Color color,float length)
	{
		flashColor = color;
		sTime = length;
		blend = 1;
	}
	
	private IEnumerator doFlash(float startAlpha, float length)
	{
		yield return new WaitForEndOfFrame();
		sTime = length;
		blend = startAlpha;
	}
	#endregion
	
	#region flash mit kopie der Kamera ----------------
	
	
	void Update()
	{
		if(blend>0.001)
		{
			flashColor.a = blend;
			// The smoothing time shrinks with blend, so sTime 0.5 at blend 0.4 gives 0.2. curvel
			// carries the velocity from one frame to the next.
			blend = Mathf.SmoothDamp(blend, 0 ,ref curvel , sTime* Mathf.Min(1,blend));
			
			mat.color = flashColor;
			mat.SetColor("_Emission",flashColor);
			inWork = true;
			
		}
		else
			inWork = false;
		
	}
	
	
	
	
	void OnGUI()
	{

		if(!inWork) return;

		GUI.depth = 3;

		if (Event.current.type.Equals(EventType.Repaint)) 
		{
			Graphics.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), texture,mat);
		}
	}
	#endregion
	
}
