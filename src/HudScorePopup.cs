using UnityEngine;


/// <summary>
/// Script for controlling hud popup numbers that visually represent the player perceived target value
/// </summary>
public class HudScorePopup : MonoBehaviour
{
    public UILabel ScoreText;

    private Vector3 mWorldPos;

    public void Init(int scoreVal, Vector3 worldPos)
    {
        ScoreText.text = scoreVal.ToString();
        mWorldPos = worldPos;

        // Places the popup before its first render.
        Update();
    }

    private void Update()
    {
        // Without a main camera, the popup keeps its last position.
        if(Camera.main != null)
        {
            // Projected from world to screen and back through the UI camera each frame, so the
            // number follows the main camera's moves.
            Vector3 screenPos = Camera.main.WorldToScreenPoint(mWorldPos);

            transform.position = Singleton<BattleHudController>.Instance.BattleUICamera.ScreenToWorldPoint(screenPos);
        }
    }

    public void OnFinish()
    {
        GameObject.Destroy(gameObject);
    }
}
