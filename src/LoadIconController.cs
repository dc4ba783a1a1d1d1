using UnityEngine;

public class LoadIconController : MonoBehaviour
{
    public UIPlayTween ShowLoadingTween;
    public UIPlayTween HideLoadingTween;

    private static bool mShowingSpinner = false;
    private static bool mWantToShowSpinner = false;

    private static LoadIconController gLoadIconController = null;

    private void Awake()
    {
        LoadIconController.gLoadIconController = this;
    }

    private static bool mInputLocked = false;

    /// <summary>
    /// Runs the tweens once per frame to match the wanted state, so a Show and Hide in the same
    /// frame play neither tween.
    /// </summary>
    private void Update()
    {
        // if we want to show the spinner, but it's not locked on
        // then send the message to turn it on
        if (LoadIconController.mWantToShowSpinner && !LoadIconController.mShowingSpinner)
        {
            LoadIconController.mShowingSpinner = true;
            LoadIconController.gLoadIconController.ShowLoadingTween.SendClick();
        }
        // if we don't want to show the spinner anymore, but it's locked on
        // then send the message to turn it off
        if (!LoadIconController.mWantToShowSpinner && LoadIconController.mShowingSpinner)
        {
            LoadIconController.mShowingSpinner = false;
            LoadIconController.gLoadIconController.HideLoadingTween.SendClick();
        }
    }
    
    public static void Show()
    {
        if(LoadIconController.gLoadIconController != null)
        {
            LoadIconController.mWantToShowSpinner = true;
        }
        
        // The input lock is not counted: repeated Show calls lock once and a single Hide unlocks.
        // Input locks even when no instance exists.
        if (!mInputLocked)
        {
            UICamera.LockInput();
            mInputLocked = true;
        }
    }

    public static void Hide()
    {
        if (LoadIconController.gLoadIconController != null)
        {
            LoadIconController.mWantToShowSpinner = false;
        }
        
        if (mInputLocked)
        {
            UICamera.UnlockInput();
            mInputLocked = false;
        }
    }

    public static bool IsShowing()
    {
        // True from the Show call onward, before Update has played the show tween.
        return (LoadIconController.mWantToShowSpinner || LoadIconController.mShowingSpinner);
    }


}
