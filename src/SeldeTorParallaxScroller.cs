/*
 * Moves and scales a background layer against the camera that renders its layer, giving parallax.
 * Position follows the camera by a factor per axis, and scale follows the camera's orthographic
 * zoom within the SeldeTorCamera's size range. It does nothing until such a camera with a
 * SeldeTorCamera component is found.
 */
using UnityEngine;

public class SeldeTorParallaxScroller : MonoBehaviour
{
	public float xScrollScale = 1.0f;
	public float yScrollScale = 1.0f;

	public float zoomScale = 1.0f;
	
	private Camera the_camera;
	private SeldeTorCamera gameCamera;
	
	private Vector3 origPos;
	private Vector3 prevPos;
	private Vector3 origCameraPos;
	
	// Use this for initialization
	void Start ()
	{
		this.origPos = this.transform.position;
		this.prevPos = this.origPos;
	}
	
	// LateUpdate is called once per frame
	void LateUpdate ()
	{
		if(enabled)
		{
			// First we need to find a camera.  This is required because this gameObject isn't necessarily a child of the camera
			if(the_camera == null)
			{
				the_camera = NGUITools.FindCameraForLayer(gameObject.layer);
				if(the_camera != null)
				{
					this.origCameraPos = the_camera.transform.position;
				}
			}
			
			// Only do this if we found a camera
			if(the_camera != null)
			{
				if(this.gameCamera == null)
				{
					gameCamera = the_camera.GetComponent<SeldeTorCamera>();
				}
				if(gameCamera != null)
				{
					// When something else moved the layer, the rest position shifts by the same
					// amount, so that move is kept.
					if(this.transform.position != this.prevPos)
					{
						Vector3 delta = this.prevPos - this.origPos;
					
						this.origPos = this.transform.position;
						this.origPos -= delta;
					}
				
					float x = the_camera.transform.position.x;
					float y = the_camera.transform.position.y;
					// A scroll scale of 1 leaves the layer fixed in the world; 0.5 moves it by
					// half the camera's motion, so it seems to scroll at half speed.
					Vector3 newPos = new Vector3(-x * (this.xScrollScale - 1.0f), -y * (this.yScrollScale - 1.0f), 0.0f);
					this.transform.position = this.origPos + newPos;
					
					float currSize = the_camera.orthographicSize;
					float defaultSize = 1.0f;
					// Example: sizes 5 to 10 give span 1.5, so the scale runs from 0.667 at
					// minimum size to 1 at maximum size; a zoomScale of 1 pins it at 1, and 0
					// keeps the full range.
					float span = defaultSize + (gameCamera.maxOrthoSize - gameCamera.minOrthoSize) * 0.1f;

					float scaleMagnitude = 1.0f / span;
					float scaleMagnitudeDiff = 1.0f - scaleMagnitude;
					
					scaleMagnitude += scaleMagnitudeDiff * this.zoomScale;
					scaleMagnitudeDiff -= scaleMagnitudeDiff * this.zoomScale;
					
					float progress = gameCamera.maxOrthoSize - gameCamera.minOrthoSize == 0 ? 0 : (currSize - gameCamera.minOrthoSize) / (gameCamera.maxOrthoSize - gameCamera.minOrthoSize);
					float scaleFactor = scaleMagnitude + progress * scaleMagnitudeDiff;
					this.transform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
					
                    this.prevPos = this.transform.position;
				}
			}
		}
	}
}
