/*
 * Cycles a SpriteRenderer through an array of sprites at a fixed rate in play mode, or holds a
 * frame chosen through SetFrame. Both paths share currentFrame, so the renderer is written only
 * when the frame index changes.
 */
using UnityEngine;

public class SeldeTorSpriteAnimator : MonoBehaviour
{	
	public SpriteRenderer spriteRenderer;

	public Sprite[] frames;
	public float frameRate = 1.0f;

	private float startTime = -1.0f;
	private int currentFrame = -1;
	
	void Start(){	
		if(Application.isPlaying){
	    if(spriteRenderer == null){
				spriteRenderer = gameObject.GetComponent(typeof(SpriteRenderer)) as SpriteRenderer;
			}
		}
	}
	
	void Update(){
		if(Application.isPlaying && enabled && frameRate > 0f){
	    float elapsedTime = 0;
	   
	    if(startTime < 0){
	      startTime = Time.time;
	    }
	    else{
	      elapsedTime = Time.time - startTime;
	    }
	     
	    // Mathf.Repeat wraps the elapsed frame count into [0, frames.Length); for example, 2.5 s
	    // at 2 fps over 3 frames gives Repeat(5, 3) = 2, and the int cast picks frame 2.
	    float frame = Mathf.Repeat(elapsedTime * frameRate, frames.Length);
	    
	    if(currentFrame != (int)frame){
	      currentFrame = (int)frame;
	      
	      UpdateSprite();
	    }
	  }
  }
  
  private void UpdateSprite(){
    if(spriteRenderer != null && currentFrame >= 0 && currentFrame < frames.Length){    
      spriteRenderer.sprite = frames[currentFrame];
    }
  }
  
  public void SetFrame(int frame){
  	if(frame < 0){
  	  frame = 0;
  	}
  	else if(frame > frames.Length - 1){
  	  frame = frames.Length - 1;
  	}
  	
    if(currentFrame != frame){
      currentFrame = frame;
      
      UpdateSprite();
    }
  }
}
