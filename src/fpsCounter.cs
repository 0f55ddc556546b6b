using UnityEngine;

public class fpsCounter : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Shows smoothed frames per second, only in the editor; e.g. a delta of 0.02 s shows 50.
		if (Application.isEditor) {
			(this.GetComponent(typeof(GUIText)) as GUIText).text=(1/Time.smoothDeltaTime).ToString();
		}
	}
}
