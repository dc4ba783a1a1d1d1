using UnityEngine;

/// <summary>
/// Indicator for the current power setting before launching the Yarrr
/// </summary>
public class LaunchVelocityIndicator : MonoBehaviour
{

	
	/// <summary>
	/// GameObjects which act as arrows
	/// </summary>
	public GameObject[] arrows = null;

	/// <summary>
	/// Whether the indicator is visible
	/// </summary>
	private bool visible = true;

	public bool Visible
	{
		get { return visible;}
		set
		{
			this.visible = value;
			this.UpdateArrows();
		}
	}

	private float strengthPercent = 0f;

	/// <summary>
	/// Strength of the indicator
	/// </summary>
	public float StrengthPercent
	{
		get { return this.strengthPercent; }
		set 
		{
			// Clamped to the range 0..1.
			this.strengthPercent = value;
			if (this.strengthPercent < 0)
			{
				this.strengthPercent = 0;
			}
			else if (this.strengthPercent > 1)
			{
				this.strengthPercent = 1;
			}

			this.UpdateArrows();
		}
	}

	/// <summary>
	/// Update the currently visible arrows.
	/// </summary>
	private void UpdateArrows()
	{
		// While visible, at least one arrow always shows. For example, with 5 arrows a strength of
		// 0.5 shows floor(0.5×4)+1 = 3 arrows, and 1.0 shows all 5.
		int arrowsToShow = (this.visible) ? Mathf.FloorToInt(this.strengthPercent * (this.arrows.Length - 1)) + 1 : 0;

		for (int i = 0; i < this.arrows.Length; i++)
		{
			GameObject arrow = this.arrows[i];
			if (arrow != null)
			{
				arrow.SetActive(i < arrowsToShow);
			}
		}
	}
}
