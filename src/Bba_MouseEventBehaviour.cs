/*
 * Turns Unity mouse messages on a collider into click, double-click and hover events. Each event
 * is sent with AnObject as its sender. Press and inside flags decide clicks, while a timer
 * advanced in Update decides whether a release pairs with the previous one.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class Bba_MouseEventBehaviour : MonoBehaviour
{
	#region members
	public class MouseEventArgs : System.EventArgs
	{
		public object[] ret;
		public MouseEventArgs()
		{
		}

		public MouseEventArgs(object[] _ret)
		{
			ret=_ret;
		}
	}    
	public float dblClickTime = 1f;
	private object anobject;
	private float dblClickTimer = 0;
	private bool isInside = false;
	private bool isDown = false;
	private Vector3 mousePosOnDown = Vector3.zero;
	
    #endregion
    public Bba_MouseEventBehaviour INIT(object sender)
    {
        anobject = sender;
        return this;
    }
	public object AnObject
	{
		get { return anobject; }
		set { anobject = value; }
	}
	
	#region BehaviourMethods
	private void Start()
	{
		dblClickTimer = dblClickTime;
		if (GetComponent<Collider>() != null)
		{
			GetComponent<Collider>().isTrigger = true;
		}
		
		if (anobject == null) {
			anobject = this;
		}
	}
	private void Update()
	{
		if (dblClickTimer <= dblClickTime) {
			dblClickTimer += Time.deltaTime;
		}
	}

    #endregion
	
	private bool DblClick
	{ 
		get 
		{
			// Example with dblClickTime 1: a release sets the timer to 0. A second release 0.4 s
			// later finds 0.4 < 1, returns true and sets the timer back to 1, so a third release
			// starts a new pair.
			if (dblClickTimer < dblClickTime) 
			{
				dblClickTimer = dblClickTime;
				return true;
			}
			dblClickTimer = 0;
			return false;
		}
		set 
		{
			dblClickTimer = value ? 0 : 1;
		}
	}
	#region  BehaviourSpecificMethodsForYourNeeds
	public event System.EventHandler<System.EventArgs> dblClicked;
	public event System.EventHandler<System.EventArgs> clicked;
	public event System.EventHandler<System.EventArgs> onOver;


	private void OnMouseEnter()
	{
		isInside = true;
		// Entering closes any open double-click window, so releases before entering cannot pair
		// with the next one.
		dblClickTimer = dblClickTime;
	}
	private void OnMouseOver()
	{
		if (onOver != null) 
		{
		    onOver(anobject, new System.EventArgs());
		}
	}
	private void OnMouseDown ()
	{
		isDown = true;
		mousePosOnDown = Input.mousePosition;
	}
	private void OnMouseUp()
	{		
		// Only a release over the object after a press on it is a click.
		if (isDown && isInside && clicked != null) 
		{
		    clicked(anobject, new System.EventArgs());
		}
		isDown = false;
		// DblClick is evaluated first, so it updates the timer on every release, even when the
		// pointer is outside.
		if (DblClick && isInside && dblClicked != null) 
		{
		    dblClicked(anobject, new System.EventArgs());
		}

	}
	private void OnMouseExit()
	{
		isInside=false;
		
	}
	private void OnMouseDrag()
	{
		
	}

    #endregion
}
