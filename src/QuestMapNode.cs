using UnityEngine;

/// <summary>
/// This class will communicate related information between the QuestData and the visible business-end of the single QuestMapNode.
/// </summary>

public class QuestMapNode : MonoBehaviour 
{
	public UIWidget NodeContents;
	public UISprite NodeSprite;
	public GameObject NodeCollider;
	public UILabel NodeLabel;
	public GameObject FriendPortraitObject;
	public UITexture FriendPortrait;
	public GameObject LockedFriendNodeObject;
    public UIPlayTween IdleTween;
	
	/// <summary>Contains quest information for the display of the node.</summary>
	private QuestData mQuestData;
	
    public string WaitingToLoadFriendIconId { get; set; }
    public string DisplayedFriendId { get; set; }
    public Texture2D DownloadedPortrait { get; set; }

	/// <summary>
	/// For UIButtons, notifies the map controller and passes a reference to self.
	/// </summary>
	void OnNodeClicked()
	{
		QuestMapController.Instance.OnNodePressed(this);
	}

    /// <summary>
    /// Event handler for clicking the bonus node.
    /// </summary>
    void OnBonusNodePressed()
    {
        QuestMapController.Instance.OnBonusNodePressed();
    }
	
    /// <summary>
    /// Releases the friend portrait texture along with the node.
    /// </summary>
    void OnDestroy()
    {
        ReleaseFriendPortrait();
    }

    /// <summary>
    /// Takes the friend portrait texture off the node: a downloaded one is destroyed, any other
    /// unloaded. A null texture is skipped, so a node that never loaded a portrait unloads nothing.
    /// </summary>
    public void ReleaseFriendPortrait()
    {
        Texture portrait = FriendPortrait.mainTexture;
        if(portrait != null)
        {
            FriendPortrait.mainTexture = null;
            if(portrait == DownloadedPortrait)
            {
                Destroy(portrait);
            }
            else
            {
                Resources.UnloadAsset(portrait);
            }
        }
    }

    public QuestData GetQuestData()
    {
		return mQuestData;
	}
	
	public void SetQuestData(QuestData data)
	{
		// The data is stored before the visuals are set, so GetQuestData reflects it even if a
		// later step throws.
		mQuestData = data;
		
        NodeSprite.spriteName = data.NodeTexture;

        // TutorialButtonState must not be null. An empty state registers no tutorial collider for
        // this node.
        if (mQuestData.TutorialButtonState.Length > 0)
        {
            TutorialController.GetInstance().SetStateCollider(mQuestData.TutorialButtonState, NodeCollider, true);
        }

		// Show the quest number
		NodeLabel.text = mQuestData.QuestIndex.ToString();
	}

    /// <summary>
    /// Shows either the normal contents or the bonus contents, never both. A widget left unassigned
    /// is skipped.
    /// </summary>
    public void SetBonusState(bool bonusOn)
    {
        if (NodeContents != null)
        {
            NodeContents.gameObject.SetActive(!bonusOn);
        }
        if (BonusContents != null)
        {
            BonusContents.gameObject.SetActive(bonusOn);
        }
    }
	
	/// <summary>
	/// Displays the node's sprites and icons.
	/// </summary>
	public void Show() {
		NodeContents.alpha = 1f;
    }
	
	/// <summary>
	/// Hides the node's sprites and icons.
	/// </summary>
	public void Hide() {
		// Only the alpha changes. The object stays active, so its collider and scripts remain in
		// place while hidden.
		NodeContents.alpha = 0.002f;
	}

    public UIWidget BonusContents;

    public UISprite[] SkullSprites = new UISprite[3];
}
