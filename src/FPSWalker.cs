/*
 * Drives a first-person camera rig through a CharacterController. Each enabled Update reads keys
 * and mouse into a local translation, a yaw (rotationX on this transform, relative to
 * originalRotation) and a pitch (rotationY on the camera's parent), then applies them with Move.
 * The mouse also pans the rig and zooms the camera along its local z. Viewpoints are six floats:
 * position xyz, yaw, pitch and camera local z. The setViewpoint coroutine jumps or eases to a
 * viewpoint, guarded by the static inAnim flag. The static camPosition, sqEuler and sqDist expose
 * the camera's motion since the last frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

[RequireComponent(typeof(CharacterController)) , RequireComponent(typeof(Camera))]
public class FPSWalker : MonoBehaviour, INavigation
{
	public bool flyMode = true;
	public bool doFlash=true;
	public float flashDelay;
	public float flashTime = 0.1f;
	private float sensitivityX = 7f;
	private float sensitivityY = 15f;
	
	private float minimumX = -360f;
	private float maximumX =  360f;
	
	private float minimumY = -90f;
	private float maximumY = 60f;
	
	private float[][] startVPs = new float[][]{new float[]{0f,15f,5f,325f,-35f,-39f},new float[]{-19f,15f,5f,330f,-27f,-54f}};
	
	public float projectSpeed = 6f;

	/// <summary>
	/// Static, so it is shared by every instance; while one viewpoint move runs, further
	/// setViewpoint calls are dropped, not queued.
	/// </summary>
	private static bool inAnim = false;

	public float  rotationX;
	public float  rotationY;
	
	/// <summary>
	/// Base yaw; rotationX is added on top of it and is zeroed whenever the current rotation is
	/// baked in here.
	/// </summary>
	public Quaternion originalRotation;
	private float gravity;
	private Vector3 moveDirection = Vector3.zero;
	
	private float[][] viewpoints;
	private bool grounded;
	private bool isUp=true;
	
	private CharacterController controller;
	public static Camera mainCam;
	// camera position, squared change of its euler angles and position since the last frame
	public static Vector3 camPosition;
	public static float sqEuler, sqDist;
	private static Vector3 lastEuler;
	
	private Vector3 mPosOnDown = Vector3.zero;
	
	/// <summary>
	/// Seconds since the vertical axis was released; together with dblSpeed it turns quick
	/// re-presses into a speed multiplier.
	/// </summary>
	private float dblClickCounter;
	private int dblSpeed=1;
	private int vpCounter;
	private float maxdeltatime = 0.0667f;
	
	public float mouseDensity=1.0f;
	
	private float angle;
	public static bool doAutoRotate;
	
	/// <summary>
	/// Half-width of the projection window handed to PerspectiveOffCenter as the left and right
	/// near-plane extents.
	/// </summary>
	private static float camViewAngle =  0.09f; 
	private float minLodDist=12f;
	private float maxLodDist=33f;
	
	private bool disabled;
	
	private static float currLookUp= 0.0f;

    public void Start()
	{
        controller = GetComponent<CharacterController>();
		mainCam = GetComponentInChildren< Camera>();
		
		viewpoints = startVPs;
		
		if(rigidbody)
			rigidbody.freezeRotation = true;
		
		rotationX = 0;
		rotationY = 0;	
		mainCam = GetComponentInChildren< Camera>();
	}
	
	public void setPerformance(int i){
		// For example, i = 2 gives 20 and 20 + 30 = 50.
		minLodDist = 10*i;
		maxLodDist = minLodDist+(i*15);
	}
	
	private void Update()
	{
		Vector3 euler = mainCam.transform.eulerAngles;
		// The deltas are taken against the previous frame's values before these are overwritten;
		// this runs even when disabled, so the statics stay current.
		sqEuler = (euler - lastEuler).sqrMagnitude;
		sqDist = (mainCam.transform.position - camPosition).sqrMagnitude;
		lastEuler = euler;
		camPosition = mainCam.transform.position;
		if(!disabled){
		
			// Reset every enabled frame, so any other change to the far plane does not last.
			mainCam.farClipPlane =500f;        								
			
			if(Input.GetKeyDown(KeyCode.Pause))
				doAutoRotate=!doAutoRotate;
			
			if(doAutoRotate)autoRotate();
			else {
				//braucht den raycheck noch nicht, noch kein LOD
				if(Input.GetMouseButtonDown(0) ||Input.GetMouseButtonDown(2)){
					mPosOnDown =Input.mousePosition;
				}
				//diff
				Vector3 diff = Input.mousePosition - mPosOnDown;
	
				//check if mouse was not moving
				if(Input.GetMouseButtonUp(0) ||(Input.GetKey(KeyCode.RightControl) &&(Input.GetKeyUp(KeyCode.LeftArrow) ||Input.GetKeyUp(KeyCode.RightArrow)))){
					// Left-button release, or Right Ctrl with a horizontal arrow released, bakes
					// the current yaw into the base so later turns start from zero.
					originalRotation = transform.localRotation;
					rotationX = 0;
				}
				
				Vector3 transVec = Vector3.zero;
				float speedMultiplicator = (Input.GetKey(KeyCode.LeftShift)||Input.GetKey(KeyCode.RightShift) ? 3 : 1);
	
				//dbl Click
				if(Input.GetAxisRaw("Vertical") ==0 && dblClickCounter <= 0.5f)
					dblClickCounter+= Time.deltaTime;
				else if(dblClickCounter <0.25f && dblClickCounter > 0)
				{
					dblSpeed = dblSpeed+1;
					dblClickCounter = 0;
				}else if(Input.GetAxisRaw("Vertical") == 0 && dblClickCounter >= 0.25f ){
					dblClickCounter = 1;
					dblSpeed = 1;
				}else{
					dblClickCounter = 0;
				}
				
                if(getArrowKeys()){

 					if(Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftControl))
						transVec += new Vector3(Input.GetAxisRaw("Horizontal") * speedMultiplicator * dblSpeed,0, Input.GetAxisRaw("Vertical") *speedMultiplicator*dblSpeed);
					 else
					{
						// One degree per frame (three with Shift), not scaled by the frame time.
						rotationX+= Input.GetAxisRaw("Horizontal") *1 *speedMultiplicator;
						transVec +=  new Vector3(0, 0, Input.GetAxisRaw("Vertical") *speedMultiplicator*dblSpeed);
                    }
                    if(!Input.GetMouseButton(0)){
						// Without a left-button drag, the pitch decays by 10% per frame toward
						// level.
						rotationY*=0.9f;
					}
                }else{
                    Vector3 moveVec = new Vector3(Input.GetAxisRaw("Horizontal")*dblSpeed* speedMultiplicator, 0, Input.GetAxisRaw("Vertical")*dblSpeed*speedMultiplicator);

                    // In fly mode the input is read in the camera parent's pitched frame and
                    // brought back into local space, so moving forward also climbs or sinks.
                    if (flyMode) moveVec = transform.InverseTransformDirection(mainCam.transform.parent.TransformDirection(moveVec));
                    transVec += moveVec;
                }


				//Rotation with Mouse Left
				if(Input.GetMouseButton(0)){
					rotationX += Input.GetAxis("Mouse X") *5.0f*mouseDensity;
					rotationY+= Input.GetAxis("Mouse Y") *3.0f*mouseDensity;
				}
				
				//mouse translation
				if(Input.GetMouseButton(2) || Input.GetMouseButton(1) ){	
					if(Input.GetMouseButton(2)){
						// Middle button also pulls the zoomed camera 10% per frame toward its
						// pivot.
						mainCam.transform.localPosition*=0.9f;
					}

					// Pan speed grows with zoom: at a camera z of -39 the factor is 2 + 19.5 =
					// 21.5.
					Vector3 pan = new Vector3(-Input.GetAxis("Mouse X"),-Input.GetAxis("Mouse Y"),0)*1f*(2+ -mainCam.transform.localPosition.z/2);
	
					// The pan is turned by the camera-parent and body rotations snapped to 90
					// degree steps, then converted into this transform's local space.
					transVec+= Quaternion.Inverse(transform.rotation) * roundRotation(transform.rotation) *roundRotation(mainCam.transform.parent.localRotation)* pan;
				}else{
					//resets transform on camera
					transVec*=1/(-mainCam.transform.localPosition.z+1);
					if(transVec.sqrMagnitude !=0)
						mainCam.transform.localPosition*=0.9f;
				}
				
				//scroll in z
				float scrollTemp = Input.GetAxis("Mouse ScrollWheel") * 30 *speedMultiplicator;
				mainCam.transform.localPosition+= Vector3.forward *scrollTemp;
				// Component-wise minimum keeps every camera local coordinate at or below 0, so
				// scrolling never pushes it past the pivot.
				mainCam.transform.localPosition = Vector3.Min(Vector3.zero,mainCam.transform.localPosition);
				
				//clamp and apply Rotation
				rotationY=  ClampAngle (rotationY, minimumY, maximumY);
				// About Vector3.left, so a positive rotationY pitches upward.
				Quaternion yQuaternion = Quaternion.AngleAxis (rotationY, Vector3.left);
		
				rotationX=  ClampAngle (rotationX, minimumX, maximumX);
				Quaternion xQuaternion = Quaternion.AngleAxis (rotationX, Vector3.up);
				
				transform.localRotation =  originalRotation* xQuaternion; 	//rotation mit original
				
				// Local to world, then scaled by projectSpeed; PageUp and PageDown below replace
				// the y component rather than adding to it.
				moveDirection = transform.TransformDirection(transVec);
				moveDirection*=	projectSpeed;
				
				// Up and down at 2 units a second (Shift: 6); Move below applies the frame time.
				if(Input.GetKey(KeyCode.PageUp))
					moveDirection.y = 2f * speedMultiplicator;
	 			else if(Input.GetKey(KeyCode.PageDown))
					moveDirection.y = -2f * speedMultiplicator;
				
				controller.Move(moveDirection * Time.deltaTime );
				mainCam.transform.parent.localRotation= yQuaternion;	//muss immer hier gesetzt werden
			}
        }
	}

	public bool getArrowKeys()
    {
		return (Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.RightArrow) ||Input.GetKey(KeyCode.LeftArrow)||Input.GetKey(KeyCode.DownArrow));
	}
	
	
	public static Vector3 roundVector(Vector3 vec)
	{
		// A unit component whose square is above one half becomes ±1 and the rest become 0; (0.8,
		// 0.6, 0) gives (1, 0, 0) times the length.
		Vector3 res = vec.normalized;
		for(int i = 0; i< 3; i++)
			res[i] = Mathf.Round(res[i]*res[i])*(res[i]<0? -1 : 1);
		
		return res*vec.magnitude;
	}
	
	public static Quaternion roundRotation(Quaternion q)
	{
		return Quaternion.Euler(roundEuler(q.eulerAngles));
	}
	
	public static Vector3 roundEuler(Vector3 vec)
	{
		// Each angle snaps to the nearest multiple of 90; eulerAngles lie in 0 to 360, so 325
		// gives 360 and 40 gives 0.
		Vector3 res = vec/90;
		for(int i = 0; i< 3; i++)
			res[i] = Mathf.Round(res[i])*(res[i]<0? -1 : 1);
		
		return res*90;
	}
	
	public void autoRotate(){
		// Six degrees per second of absolute yaw; originalRotation follows, so manual control
		// resumes from this heading.
		angle+= 6.0f* Time.deltaTime;
		transform.localRotation = Quaternion.AngleAxis(angle, Vector3.up);
		originalRotation = transform.localRotation;
	}
	
	public void setData(object[] o){
		if(o == null) return;
		// Needs a string in o[0]; unknown commands do nothing and later elements are ignored.
		switch((string)o[0]){
			case "next": setNextViewPoint(); break;
			case "reset": reset(); break;
			case "firstViewpoint": setFirstViewPoint(); break;
		}
	}
	
	// each viewpoint: position xyz, yaw in w
	public void setViewpoints(Vector4[] vp){
		vpCounter = 0;
		// Pitch and camera z are set to 0; an empty array leaves nothing for setFirstViewPoint or
		// setNextViewPoint to index.
		viewpoints = new float[vp.Length][];
		for(int i = 0; i < vp.Length; i++) viewpoints[i] = new float[]{vp[i].x, vp[i].y, vp[i].z, vp[i].w, 0f, 0f};
	}
	
	internal void setFirstViewPoint(){
		vpCounter = 0;
		StartCoroutine(setViewpoint(viewpoints[0],false));
	}
	
	public void setNextViewPoint(){
		// Wraps after the last entry: with three viewpoints the counter goes 1, 2, 0.
		if(vpCounter < viewpoints.Length-1)
			vpCounter++;
		else
			vpCounter =0;
		StartCoroutine(setViewpoint(viewpoints[vpCounter],true));
	}
	
	public void setViewpointTo(Transform t){
		setViewpointTo(t, true);
	}
	
	public void setViewpointTo(Transform t, bool animated){
		// Horizontal offset from this object to t, with height dropped; if both coincide, step
		// below is t.position itself.
		Vector3 dir = Vector3.Scale(t.position,new Vector3(1f,0f,1f)) - Vector3.Scale(transform.position, new Vector3(1f,0f,1f));
		// Reversed, scaled to 3 units and turned by t's rotation, then placed relative to t; the
		// target height is raised by 1.
		Vector3 step =  (t.TransformDirection(dir.normalized*-3)) + t.position;
		
		
		// Layout is x, y, z, yaw, pitch (as rotationY), camera local z. The current yaw, pitch and
		// zoom are kept.
		float[] vp = new float[]{step.x, step.y+1, step.z,transform.localEulerAngles.y,rotationY,mainCam.transform.localPosition.z};
		StartCoroutine(setViewpoint(vp,animated));
	}

	IEnumerator setViewpoint(float[] vp, bool animated)
	{
		// The flash starts before the end-of-frame wait.
		if(!inAnim){
			inAnim = true;
			
			if(doFlash)
				mainCam.GetComponent<CamScreenFlash>().flash(1+flashDelay, flashTime);
			
			yield return new WaitForEndOfFrame();
			
			Vector3 _pos =  new Vector3(vp[0],vp[1],vp[2]);
			Quaternion _rot =  Quaternion.AngleAxis(vp[3], Vector3.up);
			Quaternion _rotCam =  Quaternion.Euler(vp[4],0f,0f);
			Vector3 _camPos =  new Vector3(0f,0f,vp[5]);

            // Only the yaw is set here; Update applies it on the next frame unless the jump branch
            // sets it directly.
            originalRotation= _rot;
			rotationX=0;
			
			mainCam.transform.localEulerAngles = Vector3.zero;	
			if(!animated)
			{
				transform.position = _pos;
				transform.localRotation =_rot;
				mainCam.transform.localPosition = _camPos;
				rotationY = vp[4];
			}else
			{	
				float currveloc =0;
				// The Lerp factor grows by a tenth of each frame's time, so the ease reaches t = 1
				// after 10 seconds at most; the loop stops within about 0.32 units of the target.
				while((transform.position - _pos).sqrMagnitude > 0.1f){
					yield return 0;
					currveloc += Time.deltaTime/10;
					
					transform.position = Vector3.Lerp(transform.position, _pos, currveloc);
					mainCam.transform.localPosition = Vector3.Lerp(mainCam.transform.localPosition, _camPos, currveloc);
				}
			}
		
			// Cleared before the final frame wait; the raycast then sets isUp when nothing lies
			// within 1 unit below.
			inAnim = false;
			yield return new WaitForEndOfFrame();
			
			
			RaycastHit hit;
			isUp = !Physics.Raycast(new Ray(transform.position, Vector3.down) ,out hit, 1);
			Debug.Log("isUp "+isUp +" orig "+ transform.position);
		}
	}
	
	internal float[][] getViepoints(){
		// Hands out the stored array itself; a caller's edits change the viewpoints.
		return this.viewpoints;
	}
	
	public Vector3 getPosition(){
		return transform.position;
	}
	
	public void flash(){
		mainCam.GetComponent<CamScreenFlash>().flash(1+flashDelay,flashTime);
	}
	
	public void reset(){
		vpCounter=0;
		// Restores the defaults and zeroes the camera's local rotation without moving the rig.
		viewpoints = startVPs;
		mainCam.transform.localEulerAngles = Vector3.zero;
	}
	
	public static float ClampAngle (float angle, float min, float max) {
		// Wraps by one turn at most before clamping: 370 becomes 10, and a pitch of 70 is clamped
		// to 60.
		if (angle < -360F)
			angle += 360F;
		if (angle > 360F)
			angle -= 360F;
		return Mathf.Clamp (angle, min, max);
	}

	//offCenter
	private static float setPerspectiveOffCenter(float lookUp, Camera cam){

		
		// Shifts the projection window vertically by lookUp times 0.01, clamped to ±0.05. Returns
		// 3 inside the limit and 0.5 at it. Example at 1920×1080: lookUp 2 gives top 0.0706 and
		// bottom -0.0306.
		float ratio = (float) Screen.height / (float) Screen.width;
		lookUp*= 0.01f;
		lookUp = Mathf.Clamp(lookUp, -0.05f, 0.05f);
		float top =  camViewAngle*ratio +lookUp;
		float bottom = -camViewAngle*ratio +lookUp;
		
		cam.projectionMatrix = PerspectiveOffCenter(-camViewAngle,camViewAngle,bottom,top,cam.nearClipPlane,cam.farClipPlane);
		
		return Mathf.Abs(lookUp) < 0.05f ? 3f : 0.5f;
	}
	
	

	
	/// <summary>
	/// Builds the standard OpenGL-style off-center frustum matrix from near-plane extents; the -1
	/// in row 3 sets w to the negated view z.
	/// </summary>
	private static Matrix4x4 PerspectiveOffCenter(float left, float right, float bottom, float top, float near, float far){
		
		float x =  2.0f * near / (right - left);
		float y = 2.0f * near / (top - bottom);
		float a = (right + left) / (right - left);
		float b = (top + bottom) / (top - bottom);
		float c = -(far + near) / (far - near);
		float d = -(2.0f * far * near) / (far - near);
		float e = -1.0f;
		
		Matrix4x4 m = new Matrix4x4 ();
		
		m[0,0] = x;
        m[0,1] = 0;
        m[0,2] = a;
        m[0,3] = 0;
        m[1,0] = 0;
        m[1,1] = y;
        m[1,2] = b;
        m[1,3] = 0;
        m[2,0] = 0;
        m[2,1] = 0;
        m[2,2] = c;
        m[2,3] = d;
        m[3,0] = 0;
        m[3,1] = 0;
        m[3,2] = e;
        m[3,3] = 0;
        
		return m;
	} 
	
	public void disable(bool b)
	{
		// While true, Update only refreshes the static motion values; running viewpoint coroutines
		// continue.
		this.disabled = b;
	}
	
	public Camera getCamera(){
		return mainCam;
	}
		
	public object[] getData(){
		// Boxed in the order yaw, pitch, world position.
		return new object[]{rotationX,rotationY, getPosition()};
	}

    public void setCameraFitToPreview(PresenterSymbol symbol)
    {
    }
	
}
