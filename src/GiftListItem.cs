/*
 * Displays one unclaimed gift's name and how long ago it arrived, and on click passes that gift to
 * InfoPopupController.ClaimGift.
 */
using UnityEngine;

public class GiftListItem : MonoBehaviour
{
    public UILabel Timestamp;
    public UILabel Name;

    private BridaFenInterface.UnclaimedGift mEntry;

    public BridaFenInterface.UnclaimedGift GetEntry()
    {
        return mEntry;
    }

    public void Populate(BridaFenInterface.UnclaimedGift entry)
    {
        mEntry = entry;
        Timestamp.text = PlayerInfoScript.FormatTimeString(entry.mMinutesAgo);
        Name.text = entry.mName;
    }

    void OnClick()
    {
        Singleton<InfoPopupController>.Instance.ClaimGift(mEntry);
    }
}
