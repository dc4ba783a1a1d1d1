using UnityEngine;

/// <summary>
/// Manages camera specific to BusyIcon (i.e. repositions viewport per iOS resolution choice).
/// </summary>
public class BusyIconCamera : MonoBehaviour
{
	public enum Placement
	{
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight
	}

	public Placement placement;

	private void Start()
	{
		SetViewportRect();
	}

	private void SetViewportRect()
	{
		Camera cam = camera;
		if (cam != null)
		{
			// The viewport is a square one eighth of the shorter screen side. A 1136x640 screen
			// gives 80 pixels.
			float size = Mathf.Min(Screen.width, Screen.height) * 0.125f; // in pixels
			float dx = 0; // in pixels
			float dy = 0; // in pixels

			float x = dx;
			float y = dy;

			// pixelRect counts from the bottom-left, so top placements subtract the size from the
			// height. The rect is set once, in Start.
			switch (placement)
			{
			case Placement.TopLeft:
				x = dx;
				y = Screen.height - size - dy;
				break;
			case Placement.TopRight:
				x = Screen.width - size - dx;
				y = Screen.height - size - dy;
				break;
			case Placement.BottomLeft:
				x = dx;
				y = dy;
				break;
			case Placement.BottomRight:
				x = Screen.width - size - dx;
				y = dy;
				break;
			}

			cam.pixelRect = new Rect(x, y, size, size);
		}
	}
}
