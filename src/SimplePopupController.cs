using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The modal popup: a message with OK, or a prompt with two buttons (OnOkClicked, OnCancelClicked).
/// One shows at a time, and a server error is never replaced by a normal popup: it stays until it
/// is answered.
/// </summary>
public class SimplePopupController : Singleton<SimplePopupController>
{
	public delegate void PopupButtonCallback();

	public enum PopupPriority
	{
		Normal,
		ServerError,
	}

	/// <summary>
	/// The server error text of the test servers; the live server shows network advice instead.
	/// </summary>
	public const string SERVER_ERROR = "A server error has occurred.";

	public GameObject PopupRoot;

	public UILabel TitleLabel;

	public UILabel MessageLabel;

	public UILabel OkButtonLabel;

	public UILabel CancelButtonLabel;

	public GameObject CancelButton;

	private PopupButtonCallback mOkCallback;

	private PopupButtonCallback mCancelCallback;

	private PopupPriority mPriority = PopupPriority.Normal;

	private bool mShowing = false;

	/// <summary>
	/// modal: only the popup takes taps while it shows.
	/// </summary>
	public void ShowMessage(string title, string text, PopupButtonCallback callback = null, PopupPriority priority = PopupPriority.Normal, bool modal = true)
	{
		Show(title, text, callback, null, "OK", null, priority, modal);
	}

	public void ShowPrompt(string title, string text, PopupButtonCallback yesCallback, PopupButtonCallback noCallback, PopupPriority priority = PopupPriority.Normal, bool modal = true)
	{
		Show(title, text, yesCallback, noCallback, "Yes", "No", priority, modal);
	}

	public void ShowPrompt(string title, string text, PopupButtonCallback yesCallback, PopupButtonCallback noCallback, string yesText, string noText, PopupPriority priority = PopupPriority.Normal)
	{
		Show(title, text, yesCallback, noCallback, yesText, noText, priority, true);
	}

	/// <summary>
	/// Asks to spend Gold Coins; what completes "Do you want to ... for N Gold Coins?".
	/// </summary>
	public void ShowPurchasePrompt(string what, int cost, PopupButtonCallback confirmCallback)
	{
		ShowPrompt("Confirm Purchase", "Do you want to " + what + " for " + cost + " Gold Coins?", confirmCallback, null);
	}

	public void ShowMessageForBonusStageCrew(string title, string text, List<Pirate> crew, PopupButtonCallback yesCallback, PopupButtonCallback noCallback)
	{
		ShowPrompt(title, text + "\n" + string.Join(", ", crew.ConvertAll(p => p.Data.Name)), yesCallback, noCallback);
	}

	public void ShowMessageForMissingPirates(string title, string text, List<PirateData> missing)
	{
		ShowMessage(title, text + "\n" + string.Join(", ", missing.ConvertAll(p => p.Name)));
	}

	/// <summary>
	/// Closes the popup at once, dropping its callbacks.
	/// </summary>
	public void HideImmediately()
	{
		mShowing = false;
		mPriority = PopupPriority.Normal;
		mOkCallback = null;
		mCancelCallback = null;
		PopupRoot.SetActive(false);
		if (UICamera.ColliderRestriction == PopupRoot)
		{
			UICamera.ColliderRestriction = null;
		}
	}

	/// <summary>
	/// OK, Yes or the first button: closes the popup, then calls its callback (which may show the
	/// next popup).
	/// </summary>
	public void OnOkClicked()
	{
		PopupButtonCallback callback = mOkCallback;
		HideImmediately();
		if (callback != null)
		{
			callback();
		}
	}

	public void OnCancelClicked()
	{
		PopupButtonCallback callback = mCancelCallback;
		HideImmediately();
		if (callback != null)
		{
			callback();
		}
	}

	/// <summary>
	/// The Android back key: the second button when the popup has one, else OK.
	/// </summary>
	public void OnBackClicked()
	{
		if (CancelButton.activeSelf)
		{
			OnCancelClicked();
		}
		else
		{
			OnOkClicked();
		}
	}

	private void Show(string title, string text, PopupButtonCallback okCallback, PopupButtonCallback cancelCallback, string okText, string cancelText, PopupPriority priority, bool modal)
	{
		if (mShowing && mPriority == PopupPriority.ServerError && priority != PopupPriority.ServerError)
		{
			return;
		}
		mShowing = true;
		mPriority = priority;
		mOkCallback = okCallback;
		mCancelCallback = cancelCallback;
		TitleLabel.text = title;
		MessageLabel.text = text;
		OkButtonLabel.text = okText;
		CancelButton.SetActive(cancelText != null);
		CancelButtonLabel.text = (cancelText != null) ? cancelText : string.Empty;
		PopupRoot.SetActive(true);
		UICamera.ColliderRestriction = modal ? PopupRoot : null;
	}
}
