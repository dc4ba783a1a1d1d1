using UnityEngine;

/// <summary>
/// Displays an indicator for a projectile's trajectory at launch
/// </summary>
public class LaunchTrajectoryIndicator : MonoBehaviour
{
	// Amount of segments to calculate
	private const int MAX_DOTS = 50;

	// Dot resolution
	private const int UPDATE_STEPS_PER_DOT = 5;

	// Distance between indicator dots
	private const float DOT_DISTANCE = 1;

	// Max length of indicator
	private const float MAX_LENGTH = 20;

	// Prefab to be instantiated as a dot
	public GameObject dot = null;

	// Projectiles Mass
	public float projectileMass = 0f;

	// Player that uses this indicator
	public SeldeTorCharacter_Player player = null;

	private bool visible = true;

	// Array of spawned instances of the dot prefab
	private SpriteRenderer[] dots = null;

	// Transform of the projectile launched
	private Transform projectileTransform = null;

	// Launch direction
	private Vector2 direction;
	
	public bool Visible
	{
		get { return this.visible; }
		set
		{
			this.visible = value;
			this.UpdateDots();
		}
	}

	/// <summary>
	/// Unity Start
	/// </summary>
	private void Start()
	{
		// The template stays hidden. Its parent becomes the clones' parent, and its position is
		// the origin when there is no projectile.
		if (this.dot != null)
		{
			this.dot.SetActive(false);
		}
	}

	/// <summary>
	/// Instantiated indicator prefabs are purged when this object is destroyed
	/// </summary>
	private void OnDestroy()
	{
		this.DestroyDots();
	}

	/// <summary>
	/// Sets the direction
	/// </summary>
	/// <param name="dir">Direction of the indicator</param>
	/// <param name="t">Transform of the projectile</param>
	public void Setup(Vector2 dir, Transform t)
	{
		this.direction = dir;
		this.projectileTransform = t;
		this.UpdateDots();
	}

	/// <summary>
	/// Update the visible indicator dots
	/// </summary>
	private void UpdateDots()
	{
		// The dots array is created lazily with MAX_DOTS slots and rebuilt only if its size
		// differs.
		if (this.dots == null || this.dots.Length != LaunchTrajectoryIndicator.MAX_DOTS)
		{
			this.DestroyDots();
			this.dots = new SpriteRenderer[LaunchTrajectoryIndicator.MAX_DOTS];
		}

		if (this.dot != null)
		{	
			SpriteRenderer sr;
			
			// Origin of dots
			Vector3 pos = (this.projectileTransform != null) ? this.projectileTransform.position : this.dot.transform.position;

			// Direction of dots
			Vector3 d = (Vector2) this.direction;

			// Used only to hide every dot when the direction is zero.
			float angleLength = this.direction.sqrMagnitude;
		
			// Maximum length of the indicator
			float maxLength = LaunchTrajectoryIndicator.MAX_LENGTH + this.player.IndicatorRangeMod;
			
			// Current step for dot spacing
			float step = 0;

			float nextDotSmoothUpdateStart = 0;

			int i = this.dots.Length;
			while (this.visible && i > 0 && maxLength > 0)
			{
				Vector3 prevPos = pos;

				// Update position
				pos += d * Time.fixedDeltaTime;

				d += Physics.gravity * Time.fixedDeltaTime;
				
				// Calc that step's raw distance
				Vector3 prevPosToPosVector = pos - prevPos;
				float stepDist = prevPosToPosVector.magnitude;
				
				step += stepDist;
				// At most one dot is placed per step. For example, a carried 0.8 plus a step of
				// 0.5 gives 1.3, so a dot is placed and 0.3 carries over.
				if (step >= LaunchTrajectoryIndicator.DOT_DISTANCE)
				{
					step -= LaunchTrajectoryIndicator.DOT_DISTANCE;

					// The dot is placed where the carried distance reaches DOT_DISTANCE. With 0.8
					// carried, it lands 0.2 into this step.
					Vector3 dotPos = prevPos + prevPosToPosVector.normalized * (LaunchTrajectoryIndicator.DOT_DISTANCE - nextDotSmoothUpdateStart);
					maxLength--;

					// Try to load a cached sensor dot
					int dotIndex = this.dots.Length - i;
					if (this.dots[dotIndex] != null)
					{
						sr = this.dots[dotIndex];
					}
					else
					{
						// Create the sensor dot
						GameObject dotObj = SLOTGame.InstantiateFX(this.dot) as GameObject;
						sr = (dotObj == null) ? null : dotObj.GetComponent(typeof(SpriteRenderer)) as SpriteRenderer;
						this.dots[dotIndex] = sr;
					}
					
					if (sr != null)
					{
						sr.gameObject.SetActive(this.visible && (angleLength > 0));
						sr.transform.parent = this.dot.transform.parent;
						sr.transform.position = dotPos;
					}
					
					i--;
				}

				nextDotSmoothUpdateStart = step;

			} // end initial dots update

			// Determine how many dots are shown and how many of them fade out
			int numDots = this.dots.Length - i;
			// The last third fades out. For example, 20 dots give a coefficient of 6 and a fade
			// start at 14, so j=17 gets 0.5 opacity and j=19 gets about 0.17.
			int opacityCoefficent = (int)(0.33333f * numDots);
			int fadeInStart = numDots - opacityCoefficent;
			
			// Now loop and set the opacity of each
			for (int j=0; j<numDots; ++j)
			{
				// Make indictor decreasing in opacity (to 0) as it gets farther from the catapult
				float opacity = (opacityCoefficent  <= 0) ? 1f : (j <= fadeInStart) ? 1.0f : (1.0f - (float)(j-fadeInStart)/ (float)opacityCoefficent);
				
				// Jump to the cached list
				sr = this.dots[j];				
				if (sr != null)
				{					
					sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, opacity);
				}
			} // end update of display for dots we just created
			
			// Hide the dead dots which we had a life cycle and are done now
			for (; i > 0; i--)
			{
				sr = this.dots[this.dots.Length - i];
				if (sr != null)
				{
					sr.gameObject.SetActive(false); 
				}
			}
		}
	}


	/// <summary>
	/// Destroy the dots
	/// </summary>
	private void DestroyDots()
	{
		if (this.dots != null)
		{
			foreach (SpriteRenderer sr in this.dots)
			{
				if (sr != null)
				{
					Destroy(sr.gameObject);
				}
			}
			
			this.dots = null;
		}
	}
}
