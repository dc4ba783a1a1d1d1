/*
 * Makes an object bob with a water surface by adding the water's current height fluctuation to a
 * stored rest position each frame. It also shows or hides wheel objects according to the active
 * quest.
 */
using UnityEngine;

public class SeldeTorObjectFloater : MonoBehaviour
{
	public SeldeTorWater water;
	
	private Vector3 origPos;
	private Vector3 prevPos;
	
	public GameObject[] Wheels;
	
	// Use this for initialization
	void Start ()
	{
		if(Application.isPlaying && water == null)
		{
			water = FindObjectOfType(typeof(SeldeTorWater)) as SeldeTorWater;
		}
		
		this.origPos = this.transform.position;
		this.prevPos = this.origPos;
		
		// With no active quest, the wheels keep their current state.
		QuestData data = PlayerInfoScript.GetInstance().StateData.mCurrentActiveQuest;
		if (data == null) return;
		foreach(GameObject wheel in Wheels)
		{
			wheel.SetActive(data.DisplayWheels);
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(enabled && water != null && water.waterHeightFluctuationAmount != 0 && water.waterHeightFluctuationRate != 0)
		{
			// If something else moved the object since the last frame, the rest position is
			// rebuilt from the new position minus the last applied bob offset, so that move is
			// kept.
			if(this.transform.position != this.prevPos)
			{
				float delta = this.prevPos.y - this.origPos.y;
			
				this.origPos = this.transform.position;
				this.origPos.y -= delta;
			}
		
			Vector3 newPos = new Vector3(0.0f, this.water.GetWaterHeightFluctuationAmount(), 0.0f);
			this.transform.position = this.origPos + newPos;
             
            this.prevPos = this.transform.position;
 		}
	}
}
