using UnityEngine;

/// <summary>
/// Damage number that is thrown upward with random drift, falls under gravity in world space and is
/// redrawn over the HUD each frame.
/// </summary>
public class ShowDamagePopup : MonoBehaviour {

  // Font size range for the damage text.
  public int MaxDamageFontSize = 60;
  public int MinDamageFontSize = 20;

  // Reference to UILabel for damage text.
  public UILabel DamageText;

  // Calculated world pose.
  private Vector3 mWorldPos;

  // Initial velocity.
  private Vector3 mVelocity;

  // Acceleration.
  private Vector3 mAcceleration;

  public void Init(int amount, Vector3 worldPos,SeldeTorCharacter character) {
	// Font grows with hit size: a 50 hit on 200 max HP gives ratio 0.25 and size 20 + 40 * 0.25 =
	// 30; hits above max HP exceed MaxDamageFontSize, and maxHP of 0 leaves the ratio undefined.
	float ratio = (float)amount / (float)character.maxHP;
    DamageText.fontSize = (int)(MinDamageFontSize + (MaxDamageFontSize - MinDamageFontSize) * ratio);
    DamageText.text = amount.ToString();
    mWorldPos = worldPos;

    // Calculate velocity.
    float randX = Random.Range(-1f, 1f);
    // Up speed of 4 to 7 against a pull of 8 peaks after about 0.5 to 0.9 seconds.
    float randY = Random.Range(4f, 7f);
    mVelocity = new Vector3(randX, randY, 0);

    // Calculate acceleration in -y.
    mAcceleration = new Vector3(0, -8f, 0);
  }
 
  /// <summary>
  /// Unity Messages.
  /// </summary>
  private void Update() {
    // Update position.
    mWorldPos += mVelocity * Time.deltaTime;

    // Update velocity.
    mVelocity += mAcceleration * Time.deltaTime;

    // Same world-to-HUD projection as the portrait bars; z is then zeroed so the label stays on
    // the UI plane.
    if (Camera.main != null) {
      Vector3 screenPos = Camera.main.WorldToScreenPoint(mWorldPos);
      transform.position =
        Singleton<BattleHudController>.Instance.BattleUICamera.ScreenToWorldPoint(screenPos);

      // Lock the z axis.
      transform.localPosition =
        new Vector3(transform.localPosition.x, transform.localPosition.y, 0);
    }

    // The label is enabled only after the first placement, so it doesn't appear where it spawned
    // before being moved.
    if (!DamageText.gameObject.activeSelf) {
      DamageText.gameObject.SetActive(true);
    }
  }

  /// <summary>
  /// Destroys the popup once its animation has completed.
  /// </summary>
  public void OnFinish() {
    Destroy(gameObject);
  }
}
