/*
 * Shows a name in EditorMenue.status while the mouse is over the object and clears it on exit; by
 * default the name is the IPresRowable description with § removed.
 */
using UnityEngine;

public class MB_showNameOnOver : MonoBehaviour
{
	string name="";
	
	void Awake()
	{
		name = (GetComponent(typeof(IPresRowable)) as IPresRowable).getDesciption();			
		if(name.Contains("§internal§"))
			name = name.Substring(0,name.LastIndexOf("&")) + " -internal only";
		name= name.Replace("§","");
	}	

	public void setTextToShow(string s)
	{
		name= s;
	}
	
	void OnMouseOver()
	{
		EditorMenue.status= name;
	}
	void OnMouseExit()
	{
		EditorMenue.status = "";
	}
}
