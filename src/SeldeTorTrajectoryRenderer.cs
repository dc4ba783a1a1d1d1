/*
 * Draws a world-space line through accumulated points with a LineRenderer and fades its colors in
 * or out. AddPoint and ClearPoints only edit the point list and raise a flag, so the vertices are
 * rewritten on the next Update. FadeIn and FadeOut set a target alpha and register a one-shot
 * callback. Update steps the current alpha toward that target, reapplies the colors and reports
 * Done on arrival; starting another fade reports Cancelled to the previous callback.
 */
using UnityEngine;
using System.Collections.Generic;

public class SeldeTorTrajectoryRenderer : MonoBehaviour
{
	public Material trajectoryMaterial;
	public Color startColor = Color.white;
	public Color endColor = Color.white;
	public float startWidth = 1.0f;
	public float endWidth = 1.0f;

	private LineRenderer linerenderer;

	private List<Vector3> points = new List<Vector3>();
	/// <summary>
	/// Lets several point changes in one frame cost a single LineRenderer rebuild.
	/// </summary>
	private bool updateTrajectory = false;
	/// <summary>
	/// Starts at zero while destAlpha is one, so a new trajectory fades in from invisible.
	/// </summary>
	private float currAlpha = 0.0f;
	private float destAlpha = 1.0f;
	
	public enum FadeResult {
		Cancelled = 0,
		Done = 1
	};
	
	public delegate void FadeCallback(SeldeTorTrajectoryRenderer tr, FadeResult result, object param1, object param2 );
	private FadeCallback fadeDoneCallback = null;
	private object fadeDoneCallbackParam1 = null;
	private object fadeDoneCallbackParam2 = null;
	
	// Use this for initialization
	void Start () {
		// try getting our line renderer
		linerenderer = gameObject.GetComponent<LineRenderer>();
		
		// if we are running and it does not exist, create it
		if( Application.isPlaying && linerenderer == null ){
			linerenderer = gameObject.AddComponent<LineRenderer>();
		}

		// set it up if it exists
		if( linerenderer != null ){
			// always use world space
			linerenderer.useWorldSpace = true;
			
			// set the width
			linerenderer.SetWidth( startWidth, endWidth );
			
			// assign our material
			linerenderer.material = trajectoryMaterial;
		}
		
		UpdateLineRendererColors();
	}
	
	// Update is called once per frame
	void Update () {
		if(updateTrajectory){
			updateTrajectory = false;
			
			UpdateTrajectory();
		}
		
		float fadeSpeed = 1.0f;
		
		// The callback test keeps this block running when a fade is requested while alpha already
		// equals the target, so that callback still gets Done on the next Update.
		if(currAlpha != destAlpha || fadeDoneCallback != null){
			bool fadeDone = currAlpha == destAlpha;
			
			if(currAlpha < destAlpha){
				// At one unit per second, a full fade takes one second; at 60 fps each step adds
				// about 0.0167.
				currAlpha += fadeSpeed * Time.deltaTime;
				if(currAlpha >= destAlpha){
					currAlpha = destAlpha;
					fadeDone = true;
				}
			}
			else if(currAlpha > destAlpha){
				currAlpha -= fadeSpeed * Time.deltaTime;
				if(currAlpha <= destAlpha){
					currAlpha = destAlpha;
					fadeDone = true;
				}
			}
			
			// update the color
			UpdateLineRendererColors();
			
			// if done, call any fade done callback
			if(fadeDone && fadeDoneCallback != null){
				FadeCallback callback = fadeDoneCallback;
				object callbackParam1 = fadeDoneCallbackParam1;
				object callbackParam2 = fadeDoneCallbackParam2;
				// Cleared before reporting Done so the callback fires only once.
				fadeDoneCallback = null;
				fadeDoneCallbackParam1 = null;
				fadeDoneCallbackParam2 = null;
				callback(this, FadeResult.Done, callbackParam1, callbackParam2);
			}
		}
	}
	
	private void UpdateTrajectory(){
		// update the line renderer
		if(linerenderer != null){
			linerenderer.SetVertexCount(points.Count);
			for(int i=0; i<points.Count; ++i){
				linerenderer.SetPosition(i, points[i]);
			}			
		}
	}
	
	public void AddPoint(Vector3 pos){
		float minDistance = 0.001f;
		
		// Only x and y are compared, so a point that differs from the last one only in z, or by
		// less than 0.001 on both axes, is dropped.
		if( points.Count <= 0 || 
		    Mathf.Abs(pos.x - points[points.Count - 1].x) >= minDistance ||
		    Mathf.Abs(pos.y - points[points.Count - 1].y) >= minDistance ){
			points.Add(pos);
			updateTrajectory = true;
		}
	}
	
	public void ClearPoints(){
		points.Clear();
		updateTrajectory = true;
	}
	
	private void UpdateLineRendererColors(){
		if(linerenderer != null){
	    linerenderer.SetColors(new Color(startColor.r, startColor.g, startColor.b, startColor.a * currAlpha), new Color(endColor.r, endColor.g, endColor.b, endColor.a * currAlpha));
		}		
	}
	
	public void FadeIn(FadeCallback doneCallback = null, object param1 = null, object param2 = null){
		destAlpha = 1.0f;
		
		// A pending callback is told Cancelled before the new one takes its place, so it never
		// also receives Done.
		if(fadeDoneCallback != null){
			fadeDoneCallback(this, FadeResult.Cancelled, fadeDoneCallbackParam1, fadeDoneCallbackParam2);
		}
		
		fadeDoneCallback = doneCallback;
	  fadeDoneCallbackParam1 = param1;
	  fadeDoneCallbackParam2 = param2;
	}
	
	public void FadeOut(FadeCallback doneCallback = null, object param1 = null, object param2 = null){
		destAlpha = 0.0f;
		
		if(fadeDoneCallback != null){
			fadeDoneCallback(this, FadeResult.Cancelled, fadeDoneCallbackParam1, fadeDoneCallbackParam2);
		}
		
		fadeDoneCallback = doneCallback;
	  fadeDoneCallbackParam1 = param1;
	  fadeDoneCallbackParam2 = param2;
	}
}
