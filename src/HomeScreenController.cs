using UnityEngine;

/// <summary>
/// The front end's start. Starts the platform, signs in (the restored session, else as a guest),
/// downloads the master data, loads the tables and the player, lets server errors through and shows
/// the quest map. Sent back here, it links Facebook or signs in again after a server error.
/// </summary>
public class HomeScreenController : MonoBehaviour
{
	private enum BootStep
	{
		Initialize,
		WaitInitialize,
		WaitPlatform,
		WaitLogin,
		WaitMasterData,
		WaitUpgrade,
		WaitUserData,
		Done,
	}

	/// <summary>
	/// Covers the screen until the map is shown.
	/// </summary>
	public GameObject LoadScreen;

	/// <summary>
	/// Kept across scene loads, so a front end loaded again after a battle is already started.
	/// </summary>
	private static BootStep mStep = BootStep.Initialize;

	private static HomeScreenController mInstance = null;

	private bool mMapShown = false;

	public static HomeScreenController Instance
	{
		get { return mInstance; }
	}

	void Awake()
	{
		mInstance = this;
	}

	/// <summary>
	/// Loaded again to sign in again (SceneFlowManager.ReturnToHomeScreen outside the front end).
	/// </summary>
	void Start()
	{
		if (mStep == BootStep.Done && Singleton<SceneFlowManager>.Instance.PreviousScene == SceneFlowManager.Scene.ForceBackToLogin)
		{
			if (PlayerInfoScript.GetInstance().StateData.mUpgradingToFacebook)
			{
				PlayerInfoScript.GetInstance().StateData.mUpgradingToFacebook = false;
				ClickFacebookUpgrade();
			}
			else
			{
				OnReturnAfterServerError();
			}
		}
	}

	void Update()
	{
		BridaFenManager manager = BridaFenManager.GetInstance();
		switch (mStep)
		{
		case BootStep.Initialize:
			// The native plugin's object must be there for the platform's callbacks.
			NDKPlugin.EnsureInstantiated();
			mStep = BootStep.WaitInitialize;
			manager.Initialize(OnInitialized);
			break;

		case BootStep.WaitPlatform:
			// A restored session signs in by itself; without one the player comes in as a guest.
			if (manager.IsReEstablished())
			{
				mStep = BootStep.WaitLogin;
			}
			else if (manager.CheckInitializeStatus() == BridaFenManager.StatusCode.SUCCESS && manager.CanNotReEstablished())
			{
				manager.Login(BridaFenManager.LoginType.LOGIN_GUEST);
				mStep = BootStep.WaitLogin;
			}
			break;

		case BootStep.WaitLogin:
			if (manager.CheckLoginCompleteStatus() == BridaFenManager.StatusCode.SUCCESS)
			{
				manager.CheckMasterData(manager.GetMasterVersionNo());
				mStep = BootStep.WaitMasterData;
			}
			break;

		case BootStep.WaitMasterData:
			if (manager.CheckMasterDataStatus() == BridaFenManager.StatusCode.SUCCESS)
			{
				DataManager.LoadAll();
				PlayerInfoScript.GetInstance().InitSaveData();
				ApplyUserData();
			}
			break;

		case BootStep.WaitUpgrade:
			if (manager.CheckUpgrade() || manager.CheckUpgradeError())
			{
				manager.FetchFullUserData();
				mStep = BootStep.WaitUserData;
			}
			break;

		case BootStep.WaitUserData:
			if (manager.CheckUserDataLoadStatus())
			{
				ApplyUserData();
			}
			break;

		case BootStep.Done:
			if (!mMapShown)
			{
				mMapShown = true;
				QuestMapController.Instance.ShowMapTween.SendMessage("OnClick");
				QuestMapController.Instance.OnArrivedAtMap();
				ClearLoadScreen();
			}
			break;
		}
	}

	private void OnInitialized(object status)
	{
		mStep = BootStep.WaitPlatform;
	}

	/// <summary>
	/// The user data of the sign-in (or of the last fetch) goes into the player, whose current ship
	/// takes its crew from the recruited pirates by the ship's own rule; from then on the manager
	/// shows server errors.
	/// </summary>
	private void ApplyUserData()
	{
		BridaFenInterface.UpdateInitialUserData();
		PlayerInfoScript.GetInstance().GetCurrentShip().VerifyAgainstUnlockedPirates();
		PlayerInfoScript.GetInstance().isInitialized = true;
		BridaFenManager.GetInstance().ReadyToCheckErrors = true;
		mStep = BootStep.Done;
	}

	/// <summary>
	/// The busy icon shows with the load screen, so the map starts no server call of its own
	/// (the friends list) while the home screen signs in.
	/// </summary>
	private void ShowLoadScreen()
	{
		LoadScreen.SetActive(true);
		LoadIconController.Show();
		mMapShown = false;
	}

	public static void ClearLoadScreen()
	{
		if (mInstance != null)
		{
			mInstance.LoadScreen.SetActive(false);
		}
		LoadIconController.Hide();
	}

	/// <summary>
	/// Links the guest account to Facebook, then loads the player again.
	/// </summary>
	public void ClickFacebookUpgrade()
	{
		ShowLoadScreen();
		BridaFenManager.GetInstance().FacebookUpgrade();
		mStep = BootStep.WaitUpgrade;
	}

	/// <summary>
	/// After a server error: forgets the player and the server's lists, then signs in again from
	/// the master data on.
	/// </summary>
	public void OnReturnAfterServerError()
	{
		BridaFenManager manager = BridaFenManager.GetInstance();
		manager.ReadyToCheckErrors = false;
		SceneFlowManager.ClearAllDataFromServer(true);
		ShowLoadScreen();
		manager.Login(manager.GetLoginType());
		mStep = BootStep.WaitLogin;
	}
}
