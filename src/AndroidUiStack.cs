using System.Collections.Generic;

/// <summary>
/// The Android back button's stack: the enabled AndroidBackButtons in the order they came up. Escape goes to the
/// topmost one only, so the screen below a popup is left alone.
/// </summary>
public class AndroidUiStack
{
	public static readonly AndroidUiStack Instance = new AndroidUiStack();

	private List<AndroidBackButton> mButtons = new List<AndroidBackButton>();

	public void Add(AndroidBackButton button)
	{
		mButtons.Add(button);
	}

	public void Remove(AndroidBackButton button)
	{
		mButtons.Remove(button);
	}

	/// <summary>The topmost button takes the press; if it refuses, the press is dropped.</summary>
	public void ActivateEscape()
	{
		if (mButtons.Count > 0)
		{
			mButtons[mButtons.Count - 1].TryActivate();
		}
	}
}
