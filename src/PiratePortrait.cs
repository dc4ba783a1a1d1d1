using UnityEngine;

/// <summary>
/// Drives one HUD portrait for either a fighter (SetCharacter) or a bonus loot crate
/// (SetBonusLootCrate); usedForBonusStage picks which one the other methods read.
/// </summary>
public class PiratePortrait : MonoBehaviour {
  // The full health bar.
  public PirateHealthBar HealthBar;

  // The portrait of the character.
  public UISprite Portrait;

  // A mark on the portrait for when the character is dead.
  public UISprite DeathMark;
  public UISprite DeathMark2;

  // Floating health bar for the character.
  public Transform FloatingHealthBar_NonBoss;
  public Transform FloatingHealthBar_Boss;

  // Tween for when a new turn begins.
  public Transform PlayerTurnTween;

  // Tween for the portrait when it is it's turn.
  public Transform PortraitTurnTween;

  // Tween for when a new character is taking damage.
  public Transform DamageTween;

  // Tween for when a new character is dead.
  public Transform DeathTween;

  // Tween for showing the ability is ready.
  public UIPlayTween AbilityReadyTween;

  // Sound for showing the ability is ready.
  public AudioClip AbilityReadySound;

  // Tween for resetting the ability charge to zero.
  public UIPlayTween AbilityResetTween;

  // Tween for hiding the ability icon.
  public UIPlayTween AbilityTargetStartTween;
  public UIPlayTween AbilityTargetStopTween;

  /// <summary>
  /// Health value held until the floating bar script exists, so a crate's health set too early is
  /// applied on a later frame.
  /// </summary>
  private float mPendingValue = 1f;

  private SeldeTorCharacter mCharacter;
  private Transform mCharacterAttachPoint;
  private TweenScale mTurnActiveTween;
  private PirateHealthBar mFloatingHealthBarScript;
  private Transform floatingHealthBar;

  public TweenScale TurnActiveTween {get {return mTurnActiveTween;}}

  private bool usedForBonusStage = false;

  private SeldeTorDestructible mLootCrate;


  private bool mPendingLoadHPBar = false;

  /// <summary>
  /// Null until a character with pirate data is set, so Update keeps retrying; bonus mode always
  /// uses the non-boss bar.
  /// </summary>
  public Transform GetFloatingHealthBar(){
	  if(!usedForBonusStage) {
		  Pirate pd = (mCharacter == null) ? null : mCharacter.pirateData;
		  return pd == null ? null : pd.IsBoss ? FloatingHealthBar_Boss : FloatingHealthBar_NonBoss;
	  } else {
		  return FloatingHealthBar_NonBoss;
	  }
  	}

  /// <summary>
  /// Unity Messages.
  /// </summary>
  private void Awake() {
    mTurnActiveTween = Portrait.GetComponent<TweenScale>();
  }

  
  /// <summary>
  /// Update this instance. Make sure floating health bar is hooked up.
  /// </summary>
  private void Update() {
    // The bar is looked up lazily because it stays null until a character or crate has been
    // assigned.
    if (floatingHealthBar == null) {
      floatingHealthBar = GetFloatingHealthBar();
      if (floatingHealthBar != null) {
        mFloatingHealthBarScript = floatingHealthBar.GetComponent<PirateHealthBar>();
		// Replays health that SetHealth stored while no floating bar script existed.
		if(mPendingLoadHPBar) {
			mPendingLoadHPBar = false;
			SetHealth(mPendingValue, false);
		}
      }
    }

    // The bar is hidden, not destroyed, while its target is missing or destroyed, and is shown
    // again once a live target is set.
    if (floatingHealthBar != null) {
		if(!usedForBonusStage) {
			if (mCharacter == null || mCharacter.IsDestroyed()) {
				floatingHealthBar.gameObject.SetActive(false);
				return;
			}
		}
		if(usedForBonusStage) {
			if(mLootCrate == null || mLootCrate.IsDestroyed()) {
				floatingHealthBar.gameObject.SetActive(false);
				return;
			}
		}
      
		floatingHealthBar.gameObject.SetActive(true);

		// Projects the attach point from the world camera to screen space, then back into the HUD
		// camera's space, so the bar follows the fighter on screen.
		if (Camera.main != null) {
        Vector2 screenPosition = Camera.main.WorldToScreenPoint(mCharacterAttachPoint.position);
        floatingHealthBar.transform.position =
          Singleton<BattleHudController>.Instance.BattleUICamera.ScreenToWorldPoint(screenPosition);
      }
    }
  }

  /// <summary>
  /// Public Methods. 
  /// </summary>
  public void SetCharacter(SeldeTorCharacter character) {
    // Clears bonus mode first so Update and OnClick treat this portrait as a fighter again.
    usedForBonusStage = false;
    mCharacter = character;

    // Store character attach point.
    mCharacterAttachPoint = character.transform.FindChild("TopUIAttachPoint");

    // Initialize portrait.
    Portrait.spriteName = character.pirateData.Data.HudSprite;
    Portrait.enabled = true;
    
    // Initialize portrait.
    if(BonusPortrait != null)
    	BonusPortrait.enabled = false;

    // Hide the dead mark.
    DeathMark.gameObject.SetActive(false);
    DeathMark2.gameObject.SetActive(false);
  }
  
  /// <summary>
  /// A null crate with loaddamage shows the portrait as dead (health 0) without a damage animation.
  /// </summary>
  public void SetBonusLootCrate(SeldeTorDestructible crate, bool loaddamage = false) {
    usedForBonusStage = true;
    mLootCrate = crate;

    // Store character attach point.
    if(crate != null) {
  		mCharacterAttachPoint = crate.transform.FindChild("TopUIAttachPoint");
	
	    // Hide the dead mark.
	    DeathMark.gameObject.SetActive(false);
	    DeathMark2.gameObject.SetActive(false);
	  } else if(loaddamage) {
	  	SetHealth (0,false);
	  }

    // Initialize portrait.
    Portrait.enabled = false;
    
    // Initialize portrait.
    if(BonusPortrait != null)
    	BonusPortrait.enabled = true;
  }

  /// <summary>
  /// Value is a fraction, as the default pending value of 1 suggests; anything at or below 0 marks
  /// the portrait dead.
  /// </summary>
  public void SetHealth(float value, bool playDamageAnimation) {

    if (HealthBar.SetHealth(value, playDamageAnimation)) {
		// PLay damage animation.
		DamageTween.SendMessage("OnClick");
    }

    if (mFloatingHealthBarScript != null) {
      mFloatingHealthBarScript.SetHealth(value, playDamageAnimation);

    } else if(usedForBonusStage) {
    	mPendingLoadHPBar = true;
    	mPendingValue = value;
    }

    if (value <= 0) {
      // Show the dead mark.
      DeathMark.gameObject.SetActive(true);
      DeathMark2.gameObject.SetActive(true);
      DeathTween.SendMessage("OnClick");
    }
  }

  public void OnTurnStart() {
    // Start the tween to trigger the player's turn animation.
    PlayerTurnTween.SendMessage("OnClick");

    // Start the tween to trigger the portrait's turn animation.
    PortraitTurnTween.SendMessage("OnClick");
  }

  public void OnTurnEnd() {
    // Stop portrait's turn animation.
    mTurnActiveTween.enabled = false;
  }

  /// <summary>
  /// Press-and-hold previews the fighter, unless its ready ability is usable this turn (a click
  /// confirms it instead) or a target is being chosen.
  /// </summary>
  public void OnPressed() {
    if(usedForBonusStage)
    	return;
    // mCharacter is not null-checked here, so a character must be set outside bonus mode before
    // presses arrive.
    if (mCharacter.IsDestroyed()) {
      return;
    }

    if (mCharacter.IsAbilityReady() &&
        Singleton<BattleHudController>.Instance.GetCurrentTurnCharacter() == mCharacter) {
      // We're not allowed to preview the card.
      return;
    }

    if (Singleton<SeldeTor>.Instance.GetGameState() == SeldeTor.GameState.AbilityTargetSelection) {
      // You cannot preview cards while targeting abilities use.
      return;
    }

    Singleton<BattleHudController>.Instance.SetPortraitPressedCharacter(mCharacter);
  }

  public void OnReleased() {
    Singleton<BattleHudController>.Instance.ClearPortraitPressedCharacter();
  }

  /// <summary>
  /// Capture user input, and do stuff :).
  /// </summary>
  public void OnClick() {
    if (mCharacter == null || mCharacter.IsDestroyed()) {
      return;
    }

    // While targeting, a click picks this fighter as the target unless the ability's side doesn't
    // match it.
    if (Singleton<SeldeTor>.Instance.GetGameState() == SeldeTor.GameState.AbilityTargetSelection) {
      AbilityData data = AbilityProcessor.Instance.GetCurrentAbility;
      if (data.TargetType == AbilityTarget.TargetEnemy && mCharacter.IsPlayerControlled()) {
        return;
      }

      if (data.TargetType == AbilityTarget.TargetAlly && !mCharacter.IsPlayerControlled()) {
        return;
      }

      AbilityProcessor.Instance.SetTarget(mCharacter);
    } else {
      // Outside targeting, every check below must pass before the confirmation is shown, so it
      // can't open twice or mid-attack.
      if (!mCharacter.IsPlayerControlled()) {
        // Not a player controlled character.
        return;
      }

      if (!mCharacter.HasAnyAbility()) {
        // This character does not have an ability.
        return;
      }

      if (!mCharacter.IsAbilityReady()) {
        // Ability is not ready.
        return;
      }

      if (Singleton<BattleHudController>.Instance.GetCurrentTurnCharacter() != mCharacter) {
        // This character cannot use the ability now.
        return;
      }

      if (Singleton<BattleHudController>.Instance.ConfirmingAbility()) {
        // Already in the process of confirming another ability.
        return;
      }

      if (Singleton<BattleHudController>.Instance.IsPlayerCurrentlyShooting()) {
        // Currently in middle of an attack.
        return;
      }

      Singleton<BattleHudController>.Instance.ShowAbilityConfirmation(mCharacter);
    }
  }

  /// <summary>
  /// Update the ability turn counter.
  /// </summary>
  public void UpdateAbilityTurnCounter() {
    if (mCharacter == null) {
      return;
    }

    // The ready cue also plays on the opponent's turn in PvP so both players see it; otherwise the
    // counter resets.
    if (mCharacter.HasAnyAbility() &&
        mCharacter.IsAbilityReady() &&
        Singleton<BattleHudController>.Instance.GetCurrentTurnCharacter() == mCharacter &&
        (mCharacter.IsPlayerControlled() || PlayerInfoScript.GetInstance().InPvpMatch())) {
      // Each branch stops the opposite tween first so the two don't run at once.
      AbilityResetTween.DisableTweens();
      AbilityReadyTween.SendClick();
      SLOTGameSingleton<SLOTAudioManager>.GetInstance().PlayOneShot(AbilityReadySound);
    } else {
      AbilityReadyTween.DisableTweens();
      AbilityResetTween.SendClick();
    }
  }
  public UITexture BonusPortrait;
}
