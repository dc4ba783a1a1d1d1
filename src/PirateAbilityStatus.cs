/*
 * Shows one status slot per distinct base property changed by the character's active ability
 * effects. Update waits until the game state is Ready, then Init gathers the child sprites named
 * StatusBG, StatusIcon and StatusUpDown into lists that run parallel to AbilityStats. After that,
 * each frame adds newly seen property names, drops names that no longer have an effect, fills
 * slots in order and hides the rest. SetThisCharacterForAbilityStats swaps the character and
 * clears every slot.
 */
using System.Collections.Generic;
using UnityEngine;

public class PirateAbilityStatus : MonoBehaviour
{
	public Transform[] AbilityStats;
	public List<UISprite> BGSprites = new List<UISprite>();
	public List<UISprite> IconSprites = new List<UISprite>();
	public List<UISprite> TriSprites = new List<UISprite>();
	List<string> CurrentlyDisplayedBaseNames = new List<string>();
	SeldeTorCharacter mThisCharacter;
	private bool doneInit = false;

	/// <summary>
	/// Index n in the three lists lines up with AbilityStats[n] only if each holder has exactly one
	/// sprite of each name. Inactive children are included.
	/// </summary>
	void Init()
	{
		foreach (Transform abilityHolder in AbilityStats) {
			UISprite[] sprites = abilityHolder.GetComponentsInChildren<UISprite>(true);
			foreach (UISprite sprite in sprites) {
				if (sprite.name == "StatusBG") {
					BGSprites.Add(sprite);
				}
				if (sprite.name == "StatusIcon") {
					IconSprites.Add(sprite);
				}
				if (sprite.name == "StatusUpDown") {
					TriSprites.Add(sprite);
				}
			}
		}
		doneInit = true;
	}

	public void SetThisCharacterForAbilityStats(SeldeTorCharacter character)
	{
		mThisCharacter = character;
		ResetAbilityStats();
	}

	/// <summary>
	/// The background and the triangle share the ability color at 0.7 alpha. The triangle points up
	/// only when the current value is greater than the base value, so an equal value flips it down;
	/// ATK 12 against a base of 10 keeps the scale at one.
	/// </summary>
	public void SetAbilityStats(int n, AbilityData ability)
	{
		AbilityStats[n].gameObject.SetActive(true);
		IconSprites[n].spriteName = ability.IconSpriteName;
		Color color = Singleton<SeldeTor>.Instance.GetColorFromJson(ability.BasePropertyColor);
		color.a = .7f;
		BGSprites[n].color = color;
		TriSprites[n].color = color;
		if (GetCurrentValue(ability.BasePropertyName) > GetBaseValue(ability.BasePropertyName)) {
			TriSprites[n].gameObject.transform.localScale = Vector3.one;
		}
		else {
			TriSprites[n].gameObject.transform.localScale = new Vector3(1, -1, 1);
		}
	}

	public void ResetAbilityStats()
	{
		// Clearing the names makes the next Update rebuild the list from the active effects.
		CurrentlyDisplayedBaseNames.Clear();
		foreach (Transform abilityHolder in AbilityStats) {
			abilityHolder.gameObject.SetActive(false);
		}
	}

	void Update()
	{
		if (!doneInit) {
			if (Singleton<SeldeTor>.Instance.GetGameState() == SeldeTor.GameState.Ready) {
				Init();
			}
			return;
		}

		if (mThisCharacter == null) {
			return;
		}

		foreach (AbilityEffect effect in mThisCharacter.AbilitiesInEffect) {
			if (effect.mAbility.BasePropertyName != "" && !CurrentlyDisplayedBaseNames.Contains(effect.mAbility.BasePropertyName)) {
				CurrentlyDisplayedBaseNames.Add(effect.mAbility.BasePropertyName);
			}
		}

		for (int i = 0; i < CurrentlyDisplayedBaseNames.Count; i++) {
			AbilityData ability = FindAbilityInArray(CurrentlyDisplayedBaseNames[i]);
			if (ability == null) {
				CurrentlyDisplayedBaseNames.RemoveAt(i);
				// Stepping back after RemoveAt means the element that moved into index i is
				// checked too.
				i--;
			}
		}

		// Names past AbilityStats.Length get no slot.
		for (int i = 0; i < AbilityStats.Length; i++) {
			if (i < CurrentlyDisplayedBaseNames.Count) {
				AbilityData ability = FindAbilityInArray(CurrentlyDisplayedBaseNames[i]);
				if (ability != null) {
					SetAbilityStats(i, ability);
				}
			}
			else {
				AbilityStats[i].gameObject.SetActive(false);
			}
		}
	}

	float GetCurrentValue(string propertyName)
	{
		switch (propertyName) {
			case "ATK":
				return mThisCharacter.Attack;
			case "DEF":
				return mThisCharacter.Defense;
			case "RANGE":
				return mThisCharacter.RangeMod;
			case "MASS":
				return mThisCharacter.MassScale;
			case "Trajectory":
				return mThisCharacter.IndicatorRangeMod;
			default:
				return 0;
		}
	}

	/// <summary>
	/// RANGE and Trajectory use 0 as their base and MASS uses 1, so a MassScale of 1.5 shows an up
	/// arrow and 1.0 shows a down arrow.
	/// </summary>
	float GetBaseValue(string propertyName)
	{
		switch (propertyName) {
			case "ATK":
				return mThisCharacter.pirateData.Attack;
			case "DEF":
				return mThisCharacter.pirateData.Defense;
			case "RANGE":
				return 0;
			case "MASS":
				return 1;
			case "Trajectory":
				return 0;
			default:
				return 0;
		}
	}

	/// <summary>
	/// Returns the first active effect's ability with this base name, or null if there is none.
	/// </summary>
	AbilityData FindAbilityInArray(string baseName)
	{
		AbilityData effectAbility = null;
		foreach (AbilityEffect effect in mThisCharacter.AbilitiesInEffect) {
			if (effect.mAbility.BasePropertyName == baseName) {
				effectAbility = effect.mAbility;
				break;
			}
		}
		return effectAbility;
	}
}
