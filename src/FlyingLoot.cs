using UnityEngine;

/// <summary>
/// Flies loot to the hud. Once it reaches the target, will destroy self.
/// </summary>
public class FlyingLoot : MonoBehaviour
{
	private float InitialSpeed = 1.5f;			// Determines initial speed vector towards the target
	private float Acceleration = 3.5f;			// How fast it comes in
	/// <summary>
	/// Moves the target left and up by this amount on each axis.
	/// </summary>
	private float TargetOffset = 0.09f;					// Offset inside of top right so that it gets destroyed before leaving the screen
	private float VerticalTargetAdjust = 0.19f;
	private float MaxVerticalTargetAdjust = 0.3f;


	private float mKillTimer = 5.0f;
	private Vector3 mCurrentPos = new Vector3( );			// Current position in BattleUICamera Space
	private Vector3 mTargetPos = new Vector3( );			// The end position in BattleUICamera Space
	private Vector3 mVelocity = new Vector3( );			// Current velocity
	private bool mIgoreTimescale;								// Whether to use timescaled time delta

	public void Init( Vector3 startPos, Vector3 targetPos, bool ignoreTimescale )
	{
		mCurrentPos = startPos;
		mTargetPos = targetPos;
        mTargetPos.x -= TargetOffset;
        mTargetPos.y += TargetOffset;
		mIgoreTimescale = ignoreTimescale;
		
		//compute initial velocity vector
		float initialMovementAngle = 0;
		float initialMovementSpeed = InitialSpeed;
		//velocity(any vector) = norm(any unit vector) * vector length
		//norm(unit vector) = (c*cos(x), c*sin(x)) (c - const; x - angle);
		mVelocity = initialMovementSpeed * new Vector3( (float)System.Math.Cos( initialMovementAngle ), (float)System.Math.Sin( initialMovementAngle ), 0 );
		
		
		
		// Takes the first step at once, so the transform is placed in the same frame as Init.
		Update();
		
		
	}
	
	void Update()
	{


        // NGUI's RealTime keeps the loot moving while Time.timeScale is 0.
        float dt = mIgoreTimescale ? RealTime.deltaTime : Time.deltaTime;

        mKillTimer -= dt;

		//update coordinate
		Vector3 positionOffset = mVelocity * dt;
		mCurrentPos += positionOffset;
		
		
		// Crossing either the target's x or its y ends the flight, so overshooting still counts as
		// arriving.
		if(mCurrentPos.x <= mTargetPos.x ||
			mCurrentPos.y >= mTargetPos.y )
		{
			//reached target, kill

            Destroy(gameObject);

            // Destroy is deferred until the end of the frame, so this call still runs.
            Singleton<BattleHudController>.Instance.IncrementLootCounter();
		}
		else
		{
			//compute new velocity
			transform.position = mCurrentPos;
			
            Vector3 verticalTarget = mTargetPos;

            // Lowers the aim point by 0.19 × the horizontal distance, capped at 0.3. At a distance
            // of 1.0 the drop is 0.19, and from about 1.58 on it is 0.3.
            float verticalOffset = (mCurrentPos.x - mTargetPos.x) * VerticalTargetAdjust;

            if(verticalOffset > MaxVerticalTargetAdjust)
                verticalOffset = MaxVerticalTargetAdjust;

            verticalTarget.y -=  verticalOffset;

            Vector3 vectorTowardsTarget = verticalTarget - mCurrentPos;
			float magnitude = vectorTowardsTarget.magnitude;
            // Adds to the velocity instead of replacing it, so the path bends gradually.
            mVelocity += (vectorTowardsTarget.normalized) * Acceleration * dt;
		}
		
	}



}
