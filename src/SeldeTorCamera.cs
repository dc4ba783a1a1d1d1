/*
 * Drives an orthographic camera toward a target position and orthographic size, and FixedUpdate
 * eases the live transform and size toward those targets on each physics step. Touch drags tracked
 * in dragFingerIDs pan the view with one finger and pinch-zoom with two. Zoom, framing and move
 * calls write dest_position and dest_orthosize, and ConstrainCameraPosition then pulls the target
 * back inside the renderer bounds of boundsRoot. Many helpers measure the view as it will look at
 * the target: they briefly place the transform and size there, call ScreenToWorldPoint, and
 * restore the live values. Init must run before ShowObjects, because it fills the per-zoom margin
 * tables that GetBorder reads.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SeldeTorCamera : Singleton<SeldeTorCamera> {
	/// <summary>
	/// At most this many touch IDs are tracked: one means pan, two means pinch.
	/// </summary>
	public const int MAX_DRAG_FINGERS = 2;
	
	/// <summary>
	/// Fraction of the remaining gap closed on each FixedUpdate step; the value used lies between
	/// these two and grows as the ortho size shrinks.
	/// </summary>
	private const float SMOOTH_CAMERA_POS_SPEED_MIN = 0.2f;
	private const float SMOOTH_CAMERA_POS_SPEED_MAX = 0.3f;
	/// <summary>
	/// Once an axis is within this distance of its target it snaps there, so the easing ends
	/// instead of approaching forever.
	/// </summary>
	private const float SMOOTH_CAMERA_POS_EPSILON = 0.01f;
	private const float SMOOTH_CAMERA_ZOOM_EPSILON = 0.05f;
	/// <summary>
	/// Fraction of the size gap closed per step; FixedUpdate also uses it to map ortho size to
	/// panning speed, and BuildBorderTable uses it as the launched side-margin ratio.
	/// </summary>
	private const float SMOOTH_CAMERA_ZOOM_SPEED = 0.1f;
	private const float PINCH_ZOOM_SCALE = 5f;
	private const float AUTOZOOM_SPEED = 20f;
	/// <summary>
	/// Number of samples across minOrthoSize..maxOrthoSize in each margin table.
	/// </summary>
	private const int BORDER_TABLE_SIZE = 100;
	
	public GameObject boundsRoot;
	/// <summary>
	/// World bounds of the renderers under boundsRoot, which ConstrainCameraPosition keeps the view
	/// inside; left at its default value when boundsRoot is null.
	/// </summary>
	private Bounds cameraBounds;
	/// <summary>
	/// When boundsRoot is set, Init overwrites maxOrthoSize from the bounds and the screen aspect.
	/// </summary>
	public float minOrthoSize = 10f, maxOrthoSize = 18f;
	public bool smoothPanning = true;
	public bool smoothZooming = true;
	/// <summary>
	/// Maximum world units per second that each axis may move in FixedUpdate; a negative value
	/// turns the cap off, and Init resets it to -1.
	/// </summary>
	public float cameraMovementSpeedLimit = -1f;
	
	/// <summary>
	/// IDs of touches whose drag started on the camera; the count selects pan (1) or pinch (2).
	/// </summary>
	private HashSet<int> dragFingerIDs = new HashSet<int>();
	
	/// <summary>
	/// Targets that FixedUpdate eases toward; input and framing code writes these rather than the
	/// live transform or size.
	/// </summary>
	private Vector3 dest_position;
	private float dest_orthosize = 20f;
	/// <summary>
	/// Screen-pixel center and finger distance from the previous pinch event, so each OnDrag zooms
	/// by the change since then.
	/// </summary>
	private Vector2 pinchCenter;
	private float pinchDistance;
	/// <summary>
	/// Screen-pixel margins that BuildBorderTable adds into every table entry.
	/// </summary>
	private float topBorder, bottomBorder;
	
	/// <summary>
	/// Per-zoom margins in world units, indexed by OrthoSizeToBorderTableIndex.
	/// </summary>
	private APCameraBorder[] borderTable = new APCameraBorder[BORDER_TABLE_SIZE];
	/// <summary>
	/// Left and right margins (x = l, y = r) used when launched is set, built from a wider share of
	/// the screen.
	/// </summary>
	private Vector2[] borderTable_launched = new Vector2[BORDER_TABLE_SIZE];
	/// <summary>
	/// Launch radius expressed in screen pixels at each sampled zoom.
	/// </summary>
	private float[] launchBufferTable = new float[BORDER_TABLE_SIZE];
	
	/// <summary>
	/// Renderer types left out of the bounds ShowObjects measures; static, and rebuilt by each
	/// Start.
	/// </summary>
	private static HashSet<Type> ignoreRendererTypes;
	
	private bool disableInput = false;

	public bool stopGameCamera;
	
	public bool DisableInput{
		get {
			return this.disableInput;
		}
		set {
			this.disableInput = value;
			
			// Turning input off forgets tracked fingers, so a drag in progress does not resume as
			// a pan or pinch when input returns.
			if(this.disableInput){
				this.dragFingerIDs.Clear();
			}
		}
	}
	
	public Bounds CameraBounds{
		get {
			return this.cameraBounds;
		}
	}
	
	public float DestOrthoSize{
		get {
			return this.dest_orthosize;
		}
	}
	
	private void Start(){
		ignoreRendererTypes = new HashSet<Type>();
		ignoreRendererTypes.Add(typeof( ParticleSystemRenderer ));
		
		// Clears these layers' bits in the culling mask so this camera does not draw them.
		if(this.camera != null){
			this.camera.cullingMask &= ~(1 << LayerMask.NameToLayer("TutorialPlayer"));
			this.camera.cullingMask &= ~(1 << LayerMask.NameToLayer("TutorialEnemy"));
			this.camera.cullingMask &= ~(1 << LayerMask.NameToLayer("TutorialProjectile"));
			this.camera.cullingMask &= ~(1 << LayerMask.NameToLayer("SimplePopup"));
		}
		
		this.Init();
	}
	
	/// <summary>
	/// Recomputes bounds, target and margin tables from the current scene and screen; the tables
	/// reflect the screen size and portraits as they are at the time of the call.
	/// </summary>
	public void Init(){
		cameraMovementSpeedLimit = -1f;
		
		if(this.boundsRoot != null){
			this.cameraBounds = SLOTGame.GetRendererBoundsRecursive(this.boundsRoot.transform);
			
			// Must come after the bounds are assigned, because it reads cameraBounds.
			this.CalculateMaxOrthoSize();
		}
		
		// The starting target equals the current pose, so FixedUpdate leaves the camera still
		// until something sets a new target.
		this.dest_position = this.transform.position;
		
		if(this.camera != null){
			this.dest_orthosize = this.camera.orthographicSize;
		}
		
		// Both borders must be known before BuildBorderTable, which folds them into every entry.
		this.CalculateTopBorder();
		this.CalculateBottomBorder();
		
		this.BuildBorderTable();
	}
	
	void FixedUpdate()
	{
        if(stopGameCamera) return;
        if(this.camera == null ) return;

        // normalize t to [0, 1]
        float t = 1.0f - this.camera.orthographicSize * SMOOTH_CAMERA_ZOOM_SPEED;
        if (t < 0.0f)
        {
            t = 0.0f;
        }
        if (t > 1.0f)
        {
            t = 1.0f;
        }

        // Example: ortho size 5 gives t = 1 - 0.5 = 0.5 and speed 0.25; any size of 10 or more
        // gives t = 0 and speed 0.2, so zoomed-in views close more of the gap per step.
        float speed = SMOOTH_CAMERA_POS_SPEED_MIN + (SMOOTH_CAMERA_POS_SPEED_MAX - SMOOTH_CAMERA_POS_SPEED_MIN) * t;
        Vector3 now_pos = this.transform.position;
        
        // Each axis moves speed times its remaining gap, so a gap of 4 at speed 0.2 moves 0.8, and
        // the axis snaps once the gap is under the epsilon.
        if (now_pos.x != this.dest_position.x)
        {
            float d = this.dest_position.x - now_pos.x;
            if (Mathf.Abs(d) < SMOOTH_CAMERA_POS_EPSILON)
            {
                now_pos.x = this.dest_position.x;
            }
            else
            {
                float v = d * speed;

                // With a limit of 10 and a deltaTime of 0.02, the step is capped at 0.2 units and
                // keeps its sign.
                if (this.cameraMovementSpeedLimit >= 0 && Mathf.Abs(v) > this.cameraMovementSpeedLimit * Time.deltaTime)
                {
                    v = this.cameraMovementSpeedLimit * Time.deltaTime * Mathf.Sign(v);
                }

                now_pos.x += v;
            }
        }

        if (now_pos.y != this.dest_position.y)
        {
            float d = this.dest_position.y - now_pos.y;
            if (Mathf.Abs(d) < SMOOTH_CAMERA_POS_EPSILON)
            {
                now_pos.y = this.dest_position.y;
            }
            else
            {
                float v = d * speed;

                if (this.cameraMovementSpeedLimit >= 0 && Mathf.Abs(v) > this.cameraMovementSpeedLimit * Time.deltaTime)
                {
                    v = this.cameraMovementSpeedLimit * Time.deltaTime * Mathf.Sign(v);
                }

                now_pos.y += v;
            }
        }

        if (now_pos.z != this.dest_position.z)
        {
            float d = this.dest_position.z - now_pos.z;
            if (Mathf.Abs(d) < SMOOTH_CAMERA_POS_EPSILON)
            {
                now_pos.z = this.dest_position.z;
            }
            else
            {
                float v = d * speed;

                if (this.cameraMovementSpeedLimit >= 0 && Mathf.Abs(v) > this.cameraMovementSpeedLimit * Time.deltaTime)
                {
                    v = this.cameraMovementSpeedLimit * Time.deltaTime * Mathf.Sign(v);
                }
                now_pos.z += v;
            }
        }
        this.transform.position = now_pos;

        // Zoom eases by a tenth of the remaining gap per step, with no speed cap, and snaps once
        // within 0.05.
        if(this.camera.orthographicSize != this.dest_orthosize)
        {
            float d = this.dest_orthosize - this.camera.orthographicSize;
            if(Mathf.Abs(d) < SMOOTH_CAMERA_ZOOM_EPSILON)
            {
                this.camera.orthographicSize = this.dest_orthosize;
            }
            else
            {
                this.camera.orthographicSize += d * SMOOTH_CAMERA_ZOOM_SPEED;
            }
        }
	}
	
	public void OnDragStart(){
		
		
		if(this.disableInput){
			return;
		}
		
		// don't allow the 3rd finger
		if(dragFingerIDs.Count < MAX_DRAG_FINGERS
			&& !dragFingerIDs.Contains(UICamera.currentTouchID)){
			// The finger is identified by UICamera.currentTouchID, the touch that raised this drag
			// event.
			this.dragFingerIDs.Add(UICamera.currentTouchID);
			
			// cache the start of the pinch
			if(dragFingerIDs.Count == MAX_DRAG_FINGERS){
				Vector2 notUsed1, notUsed2;
				// The baseline is taken as soon as the second finger joins, so the first pinch
				// OnDrag measures change from this moment.
				this.GetPinchParams(out this.pinchCenter, out this.pinchDistance, out notUsed1, out notUsed2);
			}
		}
	}
	
	/// <summary>
	/// Callers use this only when two fingers are tracked; the first two IDs the set yields become
	/// touch1 and touch2.
	/// </summary>
	private void GetPinchParams(out Vector2 center, out float distance, out Vector2 touchpos1, out Vector2 touchpos2){
		int touchID1 = 0, touchID2 = 0;
		int fingerCounter = 0;
		
		foreach(int fingerID in this.dragFingerIDs){
			switch(fingerCounter){
			case 0:
				touchID1 = fingerID;
				break;
			case 1:
				touchID2 = fingerID;
				break;
			}
			
			++fingerCounter;
		}
		
		UICamera.MouseOrTouch touch1 = UICamera.GetTouch(touchID1);
		UICamera.MouseOrTouch touch2 = UICamera.GetTouch(touchID2);

		Vector2 pos = touch2.pos - touch1.pos;

		// Midpoint in screen pixels: touches at (100,200) and (300,400) give a center of (200,300)
		// and a distance of about 282.8.
		center = touch1.pos + pos * 0.5f;
		distance = pos.magnitude;
		touchpos1 = touch1.pos;
		touchpos2 = touch2.pos;
	}
	
	public void OnDrag(Vector2 delta){
		if(this.disableInput){
			return;
		}
		
		if(dragFingerIDs.Contains(UICamera.currentTouchID)){
			// normal drag
			if(dragFingerIDs.Count == 1){
				
				// delta arrives in pixels; projecting it and the origin, then subtracting, gives
				// the world distance moved at the current zoom. The camera moves the opposite way
				// so the content follows the finger.
				delta = (Vector2)this.camera.ScreenToWorldPoint(delta) -
					(Vector2)this.camera.ScreenToWorldPoint(Vector2.zero);
				this.MoveCamera(-delta);
				
				// Clamps the target; the live transform is untouched here.
				this.ConstrainCameraPosition();
				
				// Without smoothing, the transform jumps straight to the clamped target.
				if(!this.smoothPanning){
					this.transform.position = this.dest_position;
				}
				
			}
			// pinch
			else {
				Vector2 touchpos1, touchpos2, center;
				float dist;
				this.GetPinchParams(out center, out dist, out touchpos1, out touchpos2);
				// Positive when the fingers spread, which Zoom turns into a smaller ortho size,
				// meaning zoom in.
				float delta_dist = dist - this.pinchDistance;
				// Passes the previous and current centers so Zoom can also pan by how far the
				// midpoint moved.
				this.Zoom(delta_dist, touchpos1, touchpos2, false, this.pinchCenter, center);
				
				this.pinchCenter = center;
				this.pinchDistance = dist;
				
				// Only the size snaps here; the position still eases, because Zoom put the live
				// transform back.
				if(!this.smoothPanning){
					this.camera.orthographicSize = this.dest_orthosize;
				}
			}
		}
	}
	
	public void OnDragEnd(){
		if(this.disableInput){
			return;
		}
		
		// Lifting one of two fingers leaves one tracked, so its next OnDrag pans; the pinch
		// baseline is only refreshed when a second finger starts again.
		if(this.dragFingerIDs.Contains(UICamera.currentTouchID)){
			this.dragFingerIDs.Remove(UICamera.currentTouchID);
		}
	}
	
	/// <summary>
	/// Changes only dest_position so that the view, at the target size, stays inside cameraBounds;
	/// the live pose is borrowed for ScreenToWorldPoint and restored at the end. Depth is never
	/// adjusted.
	/// </summary>
	public void ConstrainCameraPosition() {
		// keep references
		Vector3 pos = this.transform.position;
		float orthoSize = this.camera.orthographicSize;
		
		// use destination settings
		this.transform.position = this.dest_position;
		this.camera.orthographicSize = this.dest_orthosize;
		
		// calc camera min/max extents
		Vector3 ss_min_ext = camera.ScreenToWorldPoint(Vector2.zero);
		Vector3 ss_max_ext = camera.ScreenToWorldPoint(new Vector2(Screen.width, Screen.height));
		
		Vector3 view_min_ext;
		view_min_ext.x = Mathf.Min(ss_min_ext.x, ss_max_ext.x);
		view_min_ext.y = Mathf.Min(ss_min_ext.y, ss_max_ext.y);
		view_min_ext.z = Mathf.Min(ss_min_ext.z, ss_max_ext.z);
		Vector3 view_max_ext;
		view_max_ext.x = Mathf.Max(ss_min_ext.x, ss_max_ext.x);
		view_max_ext.y = Mathf.Max(ss_min_ext.y, ss_max_ext.y);
		view_max_ext.z = Mathf.Max(ss_min_ext.z, ss_max_ext.z);
		
		// try to fix width so it fits the level
		if(view_max_ext.x - view_min_ext.x >= this.cameraBounds.extents.x * 2){
			// A view at least as wide as the level is centered, because it cannot satisfy both
			// edges by shifting.
			this.dest_position.x = this.cameraBounds.center.x;
		}
		else if(view_max_ext.x > this.cameraBounds.center.x + this.cameraBounds.extents.x){
			// Example: bounds center 0 with extents 20 put the right edge at 20; a view right edge
			// of 23 moves the target left by 3.
			this.dest_position.x = this.transform.position.x - ( view_max_ext.x - ( this.cameraBounds.center.x + this.cameraBounds.extents.x ));
		}
		else if(view_min_ext.x < this.cameraBounds.center.x - this.cameraBounds.extents.x){
			this.dest_position.x = this.transform.position.x + ( this.cameraBounds.center.x - this.cameraBounds.extents.x ) - view_min_ext.x;
		}
		// try to fix height so it fits the level
		if(view_max_ext.y - view_min_ext.y >= this.cameraBounds.size.y){
			// size.y equals twice extents.y, matching the test used for x.
			this.dest_position.y = this.cameraBounds.center.y;
		}
		else if(view_min_ext.y < this.cameraBounds.center.y - this.cameraBounds.extents.y){
			this.dest_position.y = this.transform.position.y + ( this.cameraBounds.center.y - this.cameraBounds.extents.y ) - view_min_ext.y;
		}
		else if(view_max_ext.y > this.cameraBounds.center.y + this.cameraBounds.extents.y){
			this.dest_position.y = this.transform.position.y - ( view_max_ext.y - ( this.cameraBounds.center.y + this.cameraBounds.extents.y ));
		}
		
		// restore
		this.transform.position = pos;
		this.camera.orthographicSize = orthoSize;
	}
		
	public void MoveCamera(Vector3 delta) {
		this.MoveCamera(delta.x, delta.y, delta.z);
	}
	
	/// <summary>
	/// Offsets only the target; FixedUpdate carries the transform there over later steps, and
	/// nothing here clamps it to the bounds.
	/// </summary>
	public void MoveCamera(float dx, float dy, float dz) {
		this.dest_position.x += dx;
		this.dest_position.y += dy;
		this.dest_position.z += dz;
	}
	
	/// <summary>
	/// Sets the target without constraining it to the bounds.
	/// </summary>
	public void MoveCameraTo(Vector3 pos) {
		this.dest_position = pos;
	}
	
	/// <summary>
	/// Not clamped to minOrthoSize or maxOrthoSize.
	/// </summary>
	public void ZoomCameraTo(float orthosize){
		this.dest_orthosize = orthosize;
	}
	
	/// <summary>
	/// Jumps the position only; the ortho size keeps easing.
	/// </summary>
	public void MoveToDestination() {
		this.transform.position = this.dest_position;
	}
	
	/// <summary>
	/// Cancels pending panning by making the current position the target; a pending zoom continues.
	/// </summary>
	public void StopMoving() {
		this.dest_position = this.transform.position;
	}
	
	public void Zoom(float pinchPixels, Vector2 pinchPos1, Vector2 pinchPos2, bool immediate,
		Vector2 oldPinchCenter, Vector2 newPinchCenter) {
		Vector3 saveCurrentPosition = Vector3.zero;
		float saveCurrentOrthoSize = 0f;
		
		// For a smooth zoom, the math runs with the camera at its target pose and the live pose is
		// restored afterwards, so FixedUpdate still eases there.
		if(!immediate) {
			saveCurrentPosition = this.transform.position;
			saveCurrentOrthoSize = this.camera.orthographicSize;
		
			this.transform.position = this.dest_position;
			this.camera.orthographicSize = this.dest_orthosize;
		}
		
		// The world point under the old pinch center, taken at the target zoom before the size
		// changes.
		Vector3 oldCenterInWorldSpace = this.camera.ScreenToWorldPoint(oldPinchCenter);
		
		// zoom
		float orthosize = this.dest_orthosize;
		float fact = 0.005f;
		// Every 200 pixels of spread lowers the size by 5 units: 200 * 5 * 0.005 = 5.
		orthosize -= pinchPixels * PINCH_ZOOM_SCALE * fact;
		
		if(orthosize < this.minOrthoSize){
			orthosize = this.minOrthoSize;
		}
		else if(orthosize > this.maxOrthoSize){
			orthosize = this.maxOrthoSize;
		}
		
		this.dest_orthosize = orthosize;
		
		this.camera.orthographicSize = this.dest_orthosize;
		
		// Projecting the new center after the size change and moving by the difference keeps the
		// world point that was under the fingers under their new midpoint.
		Vector3 newCenterInWorldSpace = this.camera.ScreenToWorldPoint(newPinchCenter);
		Vector3 deltaInWorldSpace = newCenterInWorldSpace - oldCenterInWorldSpace;
		this.MoveCamera(-deltaInWorldSpace.x, -deltaInWorldSpace.y, 0);
		
		
		// In immediate mode the new size stays in place and the transform jumps to the new target.
		if(immediate) {
			this.transform.position = dest_position;
		} else {
			this.transform.position = saveCurrentPosition;
			this.camera.orthographicSize = saveCurrentOrthoSize;
		}
		
		// Runs after the restore, so its own save and restore leave the live pose intact.
		this.ConstrainCameraPosition();
	}
	
	public void ShowObject(GameObject obj, bool zoomIn = false, bool center = false,
		bool shooting = false, bool launched = false,
		Vector3[] boundsScale = null, float shootingOrthoSize = 0, float minOrthoSizeScale = 1) {
		// Wraps the object in a one-element array; every option passes through unchanged.
		this.ShowObjects(new GameObject[] { obj }, zoomIn, center,
			shooting, launched,
			boundsScale, shootingOrthoSize, minOrthoSizeScale);
	}
	
	/// <summary>
	/// Frames the union of the objects' renderer bounds. It picks a size that fits them plus
	/// margins, applies it only when zooming out or when zoomIn is set, then centers on them or
	/// shifts the target until each edge is inside its margin. Null objects and bounds with no
	/// width or height are skipped.
	/// </summary>
	public void ShowObjects(GameObject[] objects, bool zoomIn = false, bool center = false,
		bool shooting = false, bool launched = false,
		Vector3[] boundsScale = null, float shootingOrthoSize = 0, float minOrthoSizeScale = 1) {
		
		if(objects != null) {
			
			float min_x = 0f, min_y = 0f, max_x = 0f, max_y = 0f;
				
			bool hasBounds = false;
			
			for(int i = 0; i < objects.Length; ++i) {
				GameObject obj = objects[i];
				if(obj != null) {
					Bounds b = SLOTGame.GetRendererBoundsRecursive(obj.transform, ignoreRendererTypes, false);
					
					if(b.size.x > 0 && b.size.y > 0) {
						
						// boundsScale scales width and height per object by index; objects beyond
						// its length keep their bounds.
						if(boundsScale != null && i < boundsScale.Length) {
							b = new Bounds(b.center, new Vector3(b.size.x * boundsScale[i].x, b.size.y * boundsScale[i].y, b.size.z));
						}
						
						// the first time since hasBounds==false
						if(!hasBounds) {
							min_x = b.center.x - b.extents.x;
							min_y = b.center.y - b.extents.y;
							max_x = b.center.x + b.extents.x;
							max_y = b.center.y + b.extents.y;
							
							hasBounds = true;
						} else {
							float n = b.center.x - b.extents.x;
							min_x = Mathf.Min(min_x, n);
							
							n = b.center.x + b.extents.x;
							max_x = Mathf.Max(max_x, n);
							
							n = b.center.y - b.extents.y;
							min_y = Mathf.Min(min_y, n);
							
							n = b.center.y + b.extents.y;
							max_y = Mathf.Max(max_y, n);
						}
					}
				}
			}
			
			if(hasBounds) {
				// Margins in world units for the current target zoom.
				APCameraBorder border = this.GetBorder(this.dest_orthosize, shooting, launched, shootingOrthoSize);
				
				float extraBorder = 1f;
				
				float screenWidth = Screen.width - (border.l + border.r) * extraBorder;
				float screenHeight = Screen.height - (border.t + border.b) * extraBorder;
				float screenRatio = screenWidth / screenHeight;
				
				float boundsRatio =
					( border.l + border.r + max_x - min_x ) /
					( border.t + border.b + max_y - min_y );
				
				float aspect = (float) Screen.width / Screen.height;
				
				float newSize = this.dest_orthosize;
				float oldSize = newSize;
				
				APCameraBorder oldBorder = border;
				
				// When the content is relatively wider than the screen, width decides: content 40
				// wide with aspect 2 gives 40 * 0.5 / 2 = 10, which is then divided by the share
				// of pixels left after margins.
				if(screenRatio < boundsRatio) {
					newSize = ( oldBorder.l + oldBorder.r + max_x - min_x ) * 0.5f / aspect;
					
					float width = Screen.width;
					float pixelsWidthScale = ( width - ( oldBorder.l + oldBorder.r ) * extraBorder ) / width;
					
					// sanity check
					if( pixelsWidthScale > 0 ) {
						newSize /= pixelsWidthScale;
					}
				} else{
					// Otherwise height decides, since the ortho size is half the view height.
					newSize = ( oldBorder.t + oldBorder.b + max_y - min_y ) * 0.5f;
					
					float height = Screen.height;
					float pixelsHeightScale = ( height - ( oldBorder.t + oldBorder.b ) * extraBorder ) / height;
							
					// sanity check
					if( pixelsHeightScale > 0 ) {
						newSize /= pixelsHeightScale;
					}
				}
				
				// The margin is looked up at the kept destination size, and again below if that
				// size changes, because margins are fixed in pixels and their world width changes
				// with zoom.
				border = GetBorder(this.dest_orthosize, shooting, launched, shootingOrthoSize);
							
				float diff = newSize - oldSize;
				oldSize = newSize;
				
				if( newSize < this.minOrthoSize ){
					newSize = this.minOrthoSize;
				}
				else if( newSize > this.maxOrthoSize ){
					newSize = this.maxOrthoSize;
				}
				
				if( newSize != this.dest_orthosize ) {
					
					// Zooming out is always applied so the objects fit; zooming in happens only
					// when zoomIn is set.
					if( zoomIn || newSize > this.dest_orthosize ) {
						this.dest_orthosize = newSize;
						
						// minOrthoSizeScale raises the floor: a minimum of 10 with scale 1.2 keeps
						// the size at 12 or more.
						if( minOrthoSizeScale != 1 ){
							this.dest_orthosize = Mathf.Max( this.dest_orthosize, this.minOrthoSize*minOrthoSizeScale );
						}
						
						border = GetBorder(this.dest_orthosize, shooting, launched, shootingOrthoSize);
					} 
				}
			
				// View edges at the target pose, including the size chosen above.
				Vector3 ss_min_ext = this.CalcMinExtents(true);
				Vector3 ss_max_ext = this.CalcMaxExtents(true);
				
				// try to fit object to screen
				if( center ){
					this.dest_position.x = min_x + ( max_x - min_x ) * 0.5f;
					this.dest_position.y = min_y + ( max_y - min_y ) * 0.5f;
				} else{
					float d;
					
					// Right overflow pushes the target right, and the left-edge estimate moves
					// with it so the next test sees the shifted view.
					if( max_x > ss_max_ext.x - border.r ){
						d = max_x - ( ss_max_ext.x - border.r );
						
						this.dest_position.x += d;
						ss_min_ext.x += d;
					}
					
					// Left is tested after right, so when the objects are wider than the margined
					// view, the left edge wins.
					if( min_x < ss_min_ext.x + border.l ){
						d = ( ss_min_ext.x + border.l ) - min_x;
						
						this.dest_position.x -= d;
						ss_min_ext.x -= d;
						
						// The max extents are recomputed from the updated target; the min value is
						// only adjusted by hand.
						ss_max_ext = this.CalcMaxExtents(true);
					}
					
					
					// The vertical fit repeats the pattern with t as the top margin and b as the
					// bottom; bottom is tested last, so it wins on overflow.
					if( max_y > ss_max_ext.y - border.t ){
						d = max_y - ( ss_max_ext.y - border.t );
						
						this.dest_position.y += d;
						ss_min_ext.y += d;
					}
					
					if( min_y < ss_min_ext.y + border.b ){
						d = ( ss_min_ext.y + border.b ) - min_y;
						
						this.dest_position.y -= d;
					}
				}
			}
			
			// Runs even when no object had bounds, so the target is still pulled back inside the
			// level.
			ConstrainCameraPosition();
		}
	}
	
	/// <summary>
	/// Bottom-left corner of the view in world space, taking the minimum per axis; with dest set it
	/// is measured at the target pose. Without a camera it returns Vector3.zero.
	/// </summary>
	private Vector3 CalcMinExtents( bool dest ){
		if(this.camera == null){
			return Vector3.zero;
		}
		
		Vector3 pos = Vector3.zero;
		float orthoSize = 0f;
				
		if( dest ){
			pos = this.transform.position;
			orthoSize = this.camera.orthographicSize;
			
			this.transform.position = this.dest_position;
			this.camera.orthographicSize = this.dest_orthosize;
		}
		
		Vector3 ss_min_ext = camera.ScreenToWorldPoint(Vector2.zero);
		Vector3 ss_max_ext = camera.ScreenToWorldPoint(new Vector2(Screen.width, Screen.height));
		
		Vector3 view_min_ext;
		view_min_ext.x = Mathf.Min(ss_min_ext.x, ss_max_ext.x);
		view_min_ext.y = Mathf.Min(ss_min_ext.y, ss_max_ext.y);
		view_min_ext.z = Mathf.Min(ss_min_ext.z, ss_max_ext.z);
		
		if( dest ){
			this.transform.position = pos;
			this.camera.orthographicSize = orthoSize;
		}
		
		return view_min_ext;
	}
	
	/// <summary>
	/// Counterpart of CalcMinExtents that gives the top-right corner.
	/// </summary>
	private Vector3 CalcMaxExtents( bool dest ){
		if(this.camera == null){
			return Vector3.zero;
		}
		
		Vector3 pos = Vector3.zero;
		float orthoSize = 0f;
				
		if( dest ){
			pos = this.transform.position;
			orthoSize = this.camera.orthographicSize;
			
			this.transform.position = this.dest_position;
			this.camera.orthographicSize = this.dest_orthosize;
		}
		
		Vector3 ss_min_ext = camera.ScreenToWorldPoint(Vector2.zero);
		Vector3 ss_max_ext = camera.ScreenToWorldPoint(new Vector2(Screen.width, Screen.height));
		
		Vector3 view_max_ext;
		view_max_ext.x = Mathf.Max(ss_min_ext.x, ss_max_ext.x);
		view_max_ext.y = Mathf.Max(ss_min_ext.y, ss_max_ext.y);
		view_max_ext.z = Mathf.Max(ss_min_ext.z, ss_max_ext.z);
		
		if( dest ){
			this.transform.position = pos;
			this.camera.orthographicSize = orthoSize;
		}
		
		return view_max_ext;
	}
	
	/// <summary>
	/// Turns pixel margins into world lengths by projecting offsets from the screen origin; for an
	/// orthographic camera the result scales with the ortho size. Example: size 10 on a
	/// 1000-pixel-tall screen is 0.02 units per pixel, so a 120-pixel margin becomes 2.4.
	/// </summary>
	private APCameraBorder CalcBorder( float lborder, float tborder, float rborder, float bborder, bool dest ){
		if(this.camera == null){
			return APCameraBorder.zero;
		}
		
		Vector3 pos = Vector3.zero;
		float orthoSize = 0f;
				
		if( dest ){
			pos = this.transform.position;
			orthoSize = this.camera.orthographicSize;
			
			this.transform.position = this.dest_position;
			this.camera.orthographicSize = this.dest_orthosize;
		}
		
		APCameraBorder border = APCameraBorder.zero;
		
		Vector3 ss_orig = camera.ScreenToWorldPoint(Vector2.zero);
		
		Vector3 ss_lt;
		// Skips the projection when both offsets are zero, since the origin already gives the
		// answer.
		if( lborder != 0 || tborder != 0 ){
			ss_lt = camera.ScreenToWorldPoint(new Vector2(lborder, tborder));
		} else {
			ss_lt = ss_orig;
		}
		
		Vector3 ss_rb;
		if( rborder != 0 || bborder != 0 ){
			ss_rb = camera.ScreenToWorldPoint(new Vector2(rborder, bborder));
		} else {
			ss_rb = ss_orig;
		}
		
		border.l = ss_lt.x - ss_orig.x;
		border.t = ss_lt.y - ss_orig.y;
		border.r = ss_rb.x - ss_orig.x;
		border.b = ss_rb.y - ss_orig.y;
		
		if( dest ){
			this.transform.position = pos;
			this.camera.orthographicSize = orthoSize;
		}
		
		return border;
	}
	
	/// <summary>
	/// World length to pixels along x at the target pose, measured from the world origin; the
	/// inverse of CalcWorldUnits.
	/// </summary>
	private float CalcScreenPixels( float worldUnits ){
		if(this.camera == null){
			return 0f;
		}
		
		Vector3 pos = this.transform.position;
		float orthoSize = this.camera.orthographicSize;
			
		this.transform.position = this.dest_position;
		this.camera.orthographicSize = this.dest_orthosize;
		
		Vector3 ss_orig = camera.WorldToScreenPoint(Vector3.zero);
		Vector3 ss_lt = camera.WorldToScreenPoint(new Vector3(worldUnits,worldUnits,worldUnits));
				
		float pixel = ss_lt.x - ss_orig.x;
		
		this.transform.position = pos;
		this.camera.orthographicSize = orthoSize;
		
		return pixel;
	}
	
	/// <summary>
	/// Pixels to world length along x at the target pose. GetBorder depends on this reading
	/// dest_orthosize, which it sets briefly to choose the zoom.
	/// </summary>
	private float CalcWorldUnits( float screenPixels ){
		if(this.camera == null){
			return 0f;
		}
		
		Vector3 pos = this.transform.position;
		float orthoSize = this.camera.orthographicSize;
			
		this.transform.position = this.dest_position;
		this.camera.orthographicSize = this.dest_orthosize;
		
		Vector3 ss_orig = camera.ScreenToWorldPoint(Vector2.zero);
		Vector3 ss_lt = camera.ScreenToWorldPoint(new Vector2(screenPixels,screenPixels));
				
		float unit = ss_lt.x - ss_orig.x;
		
		this.transform.position = pos;
		this.camera.orthographicSize = orthoSize;
		
		return unit;
	}

	/// <summary>
	/// True while the position or size has not reached its target; false while stopGameCamera is
	/// set, when FixedUpdate does nothing.
	/// </summary>
	public bool IsMoving(){
		
		if(this.stopGameCamera){
			return false;
		}
		
		if( this.transform.position != this.dest_position ){
			return true;
		}
		
		if( this.camera.orthographicSize != this.dest_orthosize ){
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Maps size linearly onto 0..99. With min 10 and max 18, size 14 gives t = 0.5 and index
	/// floor(0.5 * 99.999) = 49; size 18 or more gives 99. The 0.001 keeps t = 1 from yielding 100.
	/// </summary>
	private int OrthoSizeToBorderTableIndex(float orthoSize){
		float t = ( orthoSize - minOrthoSize ) / ( maxOrthoSize - minOrthoSize );
		if( t < 0 ){
			t = 0;
		}
		if( t > 1 ){
			t = 1;
		}
		return (int)Mathf.Floor( t * ( BORDER_TABLE_SIZE - 0.001f ) );
	}
	
	private APCameraBorder GetBorder(float orthoSize, bool shooting, bool launched, float shootingOrthoSize){
		int id = this.OrthoSizeToBorderTableIndex(orthoSize);
		
		APCameraBorder tableBorder = this.borderTable[id];
		// Copies the table entry so the changes below do not alter the table.
		APCameraBorder border = new APCameraBorder(tableBorder.l, tableBorder.t, tableBorder.r, tableBorder.b);
		
		// Launched mode replaces only left and right, using the wider launched entries.
		if(launched){
			border.l = this.borderTable_launched[id].x;
			border.r = this.borderTable_launched[id].y;
		} else {
			float shootMargin = 75; // pixels
			
			// Shooting widens left, top and bottom to at least the launch radius plus a 75-pixel
			// margin, converting that margin at the requested size by setting dest_orthosize
			// briefly.
			if( shooting ){
				float old_dest_orthosize = this.dest_orthosize;
				this.dest_orthosize = orthoSize;
				
				float launchRadius = this.GetLaunchRadius() + this.CalcWorldUnits( shootMargin );
				this.dest_orthosize = old_dest_orthosize;
				
				border.l = Mathf.Max( border.l, launchRadius );
				border.t = Mathf.Max( border.t, launchRadius );
				border.b = Mathf.Max( border.b, launchRadius );
				
			} else if( shootingOrthoSize > 0 ){
				// With a shooting size given, the buffer is the launch radius stored in pixels for
				// that size, converted to world units at the requested size, plus the margin
				// converted at the shooting size.
				float lbuff = this.launchBufferTable[ OrthoSizeToBorderTableIndex( shootingOrthoSize ) ];
				float old_dest_orthosize = this.dest_orthosize;
				
				this.dest_orthosize = orthoSize;
				lbuff = this.CalcWorldUnits( lbuff );
				this.dest_orthosize = shootingOrthoSize;
				
				lbuff += this.CalcWorldUnits( shootMargin );
				// Restoring matters, because CalcWorldUnits reads dest_orthosize and callers keep
				// using it.
				this.dest_orthosize = old_dest_orthosize;

				border.l = Mathf.Max( border.l, lbuff );
				border.t = Mathf.Max( border.t, lbuff );
				border.b = Mathf.Max( border.b, lbuff );
			}
		}
		
		return border;	
	}
	
	/// <summary>
	/// Samples the zoom range evenly: entry i uses size min + (max - min) * i / 99, so entry 0 is
	/// minOrthoSize and entry 99 is maxOrthoSize. Each sample sets dest_orthosize so the helpers
	/// measure at that size, and the saved value is restored at the end.
	/// </summary>
	private void BuildBorderTable() {
		float old_dest_orthosize = this.dest_orthosize;
		
		// left pixel border for zoom action
		float lborderRatio = 0.02f;
		
		// left pixel border for shoot action
		float sborderRatio = SMOOTH_CAMERA_ZOOM_SPEED;
		
		// Normal side margins are 2% of screen width, so a 1000-pixel-wide screen gets 20-pixel
		// sides; top and bottom are the computed borders plus AUTOZOOM_SPEED pixels.
		float l = Screen.width * lborderRatio;
		float r = Screen.width * lborderRatio;
		float t = this.topBorder + AUTOZOOM_SPEED;
		float b = this.bottomBorder + AUTOZOOM_SPEED;
		
		// Launched side margins use 10% of screen width.
		float l2 = Screen.width * sborderRatio;
		float r2 = Screen.width * sborderRatio;
		
		float launchRadius = this.GetLaunchRadius();
		
		for( int i = 0; i < BORDER_TABLE_SIZE; i++ ){
			float t2 = i / ( BORDER_TABLE_SIZE-1f );
			this.dest_orthosize = this.minOrthoSize + ( this.maxOrthoSize - this.minOrthoSize ) * t2;
			
			this.borderTable[ i ] = this.CalcBorder( l, t, r, b, true );
			
			APCameraBorder bordertmp = this.CalcBorder( l2, t, r2, b, true);
			this.borderTable_launched[ i ] = new Vector2( bordertmp.l, bordertmp.r );
			
			this.launchBufferTable[ i ] = CalcScreenPixels( launchRadius );
		}
		
		this.dest_orthosize = old_dest_orthosize;
	}
	
	private float GetLaunchRadius() {
		return 7.5f;
	}
	
	// ===============
	
	private class APCameraBorder{
		
		public APCameraBorder(float L, float T, float R, float B){
			this.l = L;
			this.t = T;
			this.r = R;
			this.b = B;
		}
		
		/// <summary>
		/// Returns a new instance on each access, so callers may change it.
		/// </summary>
		public static APCameraBorder zero{
			get {
				return new APCameraBorder(0, 0, 0, 0);
			}
		}
		
		/// <summary>
		/// Values are world units when built by CalcBorder; borderTable_launched keeps only l and
		/// r.
		/// </summary>
		public float l = 0f, t = 0f, r = 0f, b = 0f;
	}
	
	void CalculateTopBorder(){
		
		this.topBorder = 120;
	}
	
	/// <summary>
	/// Sets bottomBorder to the screen-pixel height of the top of the character portraits; leaves
	/// it unchanged when there is no game instance or no portrait with visible size.
	/// </summary>
	void CalculateBottomBorder(){
		
		SeldeTor game = Singleton<SeldeTor>.Instance;
		
		if(game != null){
			
			Bounds charBounds = new Bounds(Vector3.zero, Vector3.zero);
			
			bool boundsInit = true;
			
			Camera cam = null;
			
			// Pass 0 reads player characters, pass 1 enemies.
			for(int charType = 0; charType < 2; ++charType){
				SeldeTorCharacter[] characters = (charType == 0) ? game.PlayerCharacters : game.EnemyCharacters;
				
				if(characters != null){
					foreach(SeldeTorCharacter character in characters){
					
						if(character != null && character.portraitObject != null){
						
							Bounds b = SLOTGame.GetUIBoundsRecursive(character.portraitObject.transform);
							if(b.size.x > 0 && b.size.y > 0){
								
								// Each portrait's center y is forced to -0.8 before merging, so
								// its height sets the top edge rather than where it sits.
								b.center = new Vector3(b.center.x, -0.8f, b.center.z);
								
								if(boundsInit) {
									charBounds = b;
									boundsInit = false;
									// The camera found for the first portrait's layer projects the
									// merged top edge.
									cam = NGUITools.FindCameraForLayer(character.portraitObject.gameObject.layer);
								} else {
									charBounds.Encapsulate(b);
								}
							}
						}
					}
				}
			}
			
			if(cam != null){			
				// Projects the top of the merged bounds; its y is the pixel distance from the
				// bottom of the screen.
				Vector3 pivotPoint = cam.WorldToScreenPoint(new Vector3(0, charBounds.center.y + charBounds.extents.y, 0));
				
				this.bottomBorder = pivotPoint.y;
			}		
		}
	}
	
	/// <summary>
	/// Largest size whose view fits inside cameraBounds on both axes. Example: bounds 80x30 on a
	/// 16:9 screen give max = extents.y = 15 and a view 53.3 wide; on a 3:1 screen, max = 40 / 3 =
	/// 13.3 and the view is 26.7 tall.
	/// </summary>
	void CalculateMaxOrthoSize(){
		
    	float boundsRatio = this.cameraBounds.size.x *1f/ this.cameraBounds.size.y;
    	float screenRatio = (float)Screen.width *1f/ Screen.height;
    	
    	if(screenRatio >= boundsRatio){
    		this.maxOrthoSize = this.cameraBounds.extents.x / screenRatio;
    	} else {
    		this.maxOrthoSize = this.cameraBounds.extents.y;
    	}
	}
}
