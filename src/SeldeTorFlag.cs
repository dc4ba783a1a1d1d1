/*
 * Drives a wind flag. SetWind turns a wind vector into a target animator blend in [-1, 1] and a
 * target yaw, and Update eases the animator's Wind_Blend parameter and the flag root's yaw toward
 * those targets each frame. The strongest MaxWindForce among the loaded quests, found in Start, is
 * the wind strength that maps to full blend.
 */
using UnityEngine;

public class SeldeTorFlag : MonoBehaviour
{


	private const float BLEND_SPEED = 0.03f;
	private const float BLEND_EPSILON = 0.01f;

	private const float ROTATE_SPEED = 0.3f;
	private const float ROTATE_EPSILON = 0.01f;

	public Transform flagRoot;

	private Animator anim;
	
	private float maxWind;
	
	/// <summary>
	/// Target for the animator's Wind_Blend value, clamped by SetWind to [-1, 1].
	/// </summary>
	private float destBlend;

	public float leftYaw = 0.0f;
	public float rightYaw = 180.0f;
	private float destYaw;

	// Use this for initialization
	void Start ()
	{
		anim = GetComponentInChildren(typeof(Animator)) as Animator;
		maxWind = 0f;
		if(QuestDataManager.Instance != null && QuestDataManager.Instance.IsLoaded)
		{
			var data = QuestDataManager.Instance.GetDatabase();
			if(data != null)
			{
				foreach(var quest in data)
				{
					if(quest.MaxWindForce > maxWind)
					{
						maxWind = quest.MaxWindForce;
					}
				}
			}
		}
		if(anim != null)
		{
			destBlend = anim.GetFloat("Wind_Blend");
		}

		if(flagRoot != null)
		{
			this.destYaw = flagRoot.localEulerAngles.y;
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		if(anim != null)
		{
			float blend = anim.GetFloat("Wind_Blend");
			
			if(blend != this.destBlend)
			{
				float delta = this.destBlend - blend;
				if(Mathf.Abs(delta) < BLEND_EPSILON)
				{
					blend = this.destBlend;
				}
				else
				{
					// Moves 3% of the remaining gap each frame, but at least 0.01, then snaps
					// within 0.01 of the target.
					blend = blend + Mathf.Sign(delta) * Mathf.Max(Mathf.Abs(delta) * BLEND_SPEED, BLEND_EPSILON);
				}
				// Rounds to two decimals, so 0.4567 becomes 0.46.
				blend = Mathf.Round(blend * 100.0f) / 100.0f;
				anim.SetFloat("Wind_Blend", blend);
			}
		}

		if(flagRoot != null)
		{
			float yaw = flagRoot.localEulerAngles.y;
			// Both angles are brought into [0, 360) so that the comparison and the step use the
			// same range; as a result the step never wraps across 0.
			while(yaw < 0)
				yaw += 360.0f;
			while(yaw >= 360.0f)
				yaw -= 360.0f;
			
			while(this.destYaw < 0)
				this.destYaw += 360.0f;
			while(this.destYaw >= 360.0f)
				this.destYaw -= 360.0f;
			
			if(yaw != this.destYaw)
			{
				float delta = this.destYaw - yaw;
				if(Mathf.Abs(delta) < ROTATE_EPSILON)
				{
					yaw = this.destYaw;
				}
				else
				{
					// Closes 30% of the remaining gap each frame: turning from 0 toward 180, the
					// yaw goes to 54, then 91.8, and snaps once it is within 0.01.
					yaw = yaw + delta * ROTATE_SPEED;
				}
				
				flagRoot.localEulerAngles = new Vector3(0, yaw, 0);
			}
		}
	}
	
	public void SetWind(Vector2 windForce)
	{
		Vector3 scale = SLOTGame.GetScale(this.transform.parent);
		
		// Sets the sign of each local scale axis to match the parent's scale and keeps each
		// magnitude.
		this.transform.localScale = new Vector3(Mathf.Abs(this.transform.localScale.x) * Mathf.Sign(scale.x), Mathf.Abs(this.transform.localScale.y) * Mathf.Sign(scale.y), Mathf.Abs(this.transform.localScale.z) * Mathf.Sign(scale.z));
		// With maxWind 10, a wind of 7.5 gives factor 0.75 and blend 0.5; no wind gives -1, and
		// wind of maxWind or more clamps to 1. When maxWind is zero the target is always -1.
		float factor = this.maxWind == 0 ? 0 : windForce.magnitude / this.maxWind;
		this.destBlend = (factor * 2.0f) - 1.0f;

		if(this.destBlend < -1.0f)
		{
			this.destBlend = -1.0f;
		}
		else if(this.destBlend > 1.0f)
		{
			this.destBlend = 1.0f;
		}

		// Negative or zero horizontal wind faces leftYaw; only a positive x picks rightYaw.
		if(windForce.x < 0)
		{
			this.destYaw = this.leftYaw;
		}
		else if(windForce.x > 0)
		{
			this.destYaw = this.rightYaw;
		}
		else
		{
			this.destYaw = this.leftYaw;
		}
	}
}
