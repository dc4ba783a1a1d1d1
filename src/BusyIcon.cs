/*
 * Spins the icon about its Y axis and advances its animation clip by hand each frame. It uses real
 * time capped at the fixed timestep, so it keeps moving when the game clock is paused or slowed,
 * and does not jump after a stall.
 */
using UnityEngine;

/// <summary>
/// Mgmt for 3D busy icon (e.g. spinner, thingamabob, or florb).
/// </summary>
public class BusyIcon : MonoBehaviour
{
	public float rotationSpeed = -400; // degree/sec
	public Animation anim;
	public string clipName;

	/// <summary>
	/// 0 means no frame has run yet.
	/// </summary>
	private float lastTime = 0;
	private float animElapsed = 0;

	private void Start()
	{
		if (anim != null)
		{
			anim.Play();
		}
	}

	private void Update()
	{
		if (Application.isPlaying)
		{
			// delta time
			float dt = 0;
			// The first frame has no earlier time, so it moves by zero.
			if (lastTime != 0)
			{
				dt = Time.realtimeSinceStartup - lastTime;
				if (dt > Time.fixedDeltaTime)
				{
					dt = Time.fixedDeltaTime;
				}
			}
			lastTime = Time.realtimeSinceStartup;

			// spin
			if (rotationSpeed != 0)
			{
				transform.Rotate(new Vector3(0, rotationSpeed * dt, 0));
			}

			// animation
			if (anim != null)
			{
				AnimationState animState = anim[clipName];
				if (animState != null)
				{
					// The clip is sampled at an internal clock that wraps at the clip length; for
					// example, 1.1 s in a 1.0 s clip becomes 0.1 s.
					animState.time = animElapsed;

					anim.Sample();

					// internal clock
					animElapsed += dt;
					animElapsed = Mathf.Repeat(animElapsed, animState.length);
				}
			}
		}
	}
}
