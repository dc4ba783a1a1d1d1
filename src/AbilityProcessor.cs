/*
 * AbilityProcessor tracks one ability in use at a time, reached through the lazily created
 * Instance. ActivateAbility records the acting character and its chosen ability, then SelectTarget
 * either builds the target list at once and hands it to APAbilitySequencer, or asks SeldeTor to
 * begin player or AI selection, whose choice arrives through one of the SetTarget overloads.
 * ProcessAbility then applies heals, damage and lasting effects to a given target, and two string
 * helpers supply numbers for an ability info dialog. FinishAbility clears the source and ability,
 * so the expected order is ActivateAbility, target selection, processing, then FinishAbility.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Desc:     Singleton that performs target selection and applies abilities
/// </summary>
public class AbilityProcessor
{
    /// <summary>
    /// Created on the first read of Instance with a plain null check and no locking.
    /// </summary>
    private static AbilityProcessor _instance;

    public static AbilityProcessor Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new AbilityProcessor();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Null before the first ActivateAbility and again after FinishAbility.
    /// </summary>
    public SeldeTorCharacter User
    {
        get
        {
            return CurrentSource;
        }
    }

    public AbilityData GetCurrentAbility
    {
        get
        {
            return CurrentAbility;
        }
    }

    private SeldeTorCharacter CurrentSource;
    private AbilityData CurrentAbility;
    /// <summary>
    /// Set only by the TargetAlly and TargetEnemy cases of SelectTarget, and passed back to
    /// EndTargetSelection when a character target arrives; it keeps its old value otherwise.
    /// </summary>
    private Type TargetType;
    /// <summary>
    /// One list object is reused for every ability and passed to the sequencer as is; only
    /// SelectTarget empties it.
    /// </summary>
    private List<SeldeTorCharacter> TargetList = new List<SeldeTorCharacter>();

    //Called from scripts where characters have targeted a single protagonist/antagonist
    public void SetTarget(SeldeTorCharacter target)
    {
        // Appends to the list SelectTarget cleared, so each call for the same activation adds one
        // more target.
        TargetList.Add(target);

        // Only a player-controlled source ends selection and hides the targeting HUD here; AI
        // selection gets no teardown in this method.
        if (CurrentSource.IsPlayerControlled())
        {
            Singleton<SeldeTor>.Instance.EndTargetSelection(TargetType);
            Singleton<BattleHudController>.Instance.HideAbilityTargeting();
        }

        APAbilitySequencer.GetInstance().StartAbilityAction(CurrentAbility, CurrentSource, TargetList);
    }

    //Called when ability targets a generic location instead of a target (whirlpool)
    public void SetTarget(Vector3 pos)
    {
        if (CurrentSource.IsPlayerControlled())
        {
            Singleton<SeldeTor>.Instance.EndTargetSelection();
            Singleton<BattleHudController>.Instance.HideAbilityTargeting();
        }

        // For TargetPoint abilities SelectTarget leaves TargetList empty, so the position is the
        // real target.
        APAbilitySequencer.GetInstance().StartAbilityAction(CurrentAbility, CurrentSource, TargetList, pos);
    }

    //Return type of opposite team
    public Type GetOppositeScriptType(Type t)
    {
        // Compares exact types: any type other than SeldeTorCharacter_Player, including a subclass
        // of it, maps to the player side.
        if (t.Equals(typeof(SeldeTorCharacter_Player)))
        {
            return typeof(SeldeTorCharacter_Enemy);
        }

        return typeof(SeldeTorCharacter_Player);
    }

    //Figure out what the targets should be then begin target processing
    private void SelectTarget()
    {
        // Cleared first so targets from the previous ability do not carry into this one.
        TargetList.Clear();

        switch (CurrentAbility.TargetType)
        {
            //No target, raise event right away
            case AbilityTarget.None:
            {
                APAbilitySequencer.GetInstance().StartAbilityAction(CurrentAbility, CurrentSource, TargetList);
            }
            break;

            //Target self, raise event right away
            case AbilityTarget.Self:
            {
                TargetList.Add(CurrentSource);

                APAbilitySequencer.GetInstance().StartAbilityAction(CurrentAbility, CurrentSource, TargetList);
            }
            break;

            //Wait for player input if player controlled
            case AbilityTarget.TargetAlly:
            {
                // Allies are characters of the source's exact runtime type.
                TargetType = CurrentSource.GetType();

                if (CurrentSource.IsPlayerControlled())
                {
                    Singleton<SeldeTor>.Instance.StartTargetSelection(TargetType);
                }
                else
                {
                    Singleton<SeldeTor>.Instance.AITargetSelection(TargetType, CurrentAbility.AIRule);
                }
            }
            break;

            //Wait for player input if player controlled
            case AbilityTarget.TargetEnemy:
            {
                // Enemies are the other side's type, as mapped by GetOppositeScriptType.
                TargetType = GetOppositeScriptType(CurrentSource.GetType());

                if (CurrentSource.IsPlayerControlled())
                {
                    Singleton<SeldeTor>.Instance.StartTargetSelection(TargetType);
                }
                else
                {
                    Singleton<SeldeTor>.Instance.AITargetSelection(TargetType, CurrentAbility.AIRule);
                }
            }
            break;

            //Target all allies
            case AbilityTarget.AllAllies:
            {
                TargetList.AddRange(Singleton<SeldeTor>.Instance.GetPirates(CurrentSource.GetType()));

                APAbilitySequencer.GetInstance().StartAbilityAction(CurrentAbility, CurrentSource, TargetList);
            }
            break;

            //Target all enemies
            case AbilityTarget.AllEnemies:
            {
                Type t = GetOppositeScriptType(CurrentSource.GetType());

                // In a bonus match the action gets the objects from GetBonusCrateObjects instead
                // of enemy characters, and TargetList stays empty.
                if (!PlayerInfoScript.GetInstance().InBonusMatch())
                {
                    TargetList.AddRange(Singleton<SeldeTor>.Instance.GetPirates(t));

                    APAbilitySequencer.GetInstance().StartAbilityAction(CurrentAbility, CurrentSource, TargetList);
                }
                else
                {
                    APAbilitySequencer.GetInstance().StartAbilityAction(CurrentAbility, CurrentSource, Singleton<SeldeTor>.Instance.GetBonusCrateObjects());
                }
            }
            break;

            //Target generic location
            case AbilityTarget.TargetPoint:
            {
                if (CurrentSource.IsPlayerControlled())
                {
                    // No type is passed because a location, not a character, is being chosen.
                    Singleton<SeldeTor>.Instance.StartTargetSelection();
                }
                else
                {
                    Singleton<SeldeTor>.Instance.AITargetSelection();
                }
            }
            break;

            // Any other target kind starts neither an action nor a selection.
            default:
            {
            }
            break;
        }
    }

    //Applies logic of ability on target
    public void ProcessAbility(SeldeTorCharacter target)
    {
        //Healing
        if (CurrentAbility.Heal > 0)
        {
            target.HealDamage(CurrentAbility.Heal);
        }

        // Flat Heal and HealPct both apply when both are set.
        if (CurrentAbility.HealPct > 0)
        {
            // A fraction of max HP, truncated: maxHP 90 with HealPct 0.15 gives (int)13.5 = 13.
            int heal = (int)(target.maxHP * CurrentAbility.HealPct);
            target.HealDamage(heal);
        }

        //Damage
        if (CurrentAbility.Damage > 0)
        {
            // Unlike heals, which act on the target at once, damage is queued through SeldeTor.
            Singleton<SeldeTor>.Instance.QueueDamage(target, CurrentAbility.Damage, null, null);
        }

        if (CurrentAbility.DamagePct > 0)
        {
            int damage = (int)(target.maxHP * CurrentAbility.DamagePct);
            Singleton<SeldeTor>.Instance.QueueDamage(target, damage, null, null);
        }

        //Duration/Passives
        if (CurrentAbility.Duration > 0 || CurrentAbility.NullifyNextAttack || CurrentAbility.TurnBump > 0)
        {
            // Stat bonuses, penalties and other lasting fields reach the target only through this
            // call, which runs only when Duration, NullifyNextAttack or TurnBump is set.
            target.ApplyAbility(CurrentAbility);
        }
    }

    //Applies logic of ability on target when ability only focuses on Destructibles
    public void ProcessAbility(SeldeTorDestructible target)
    {
        //Damage
        if (CurrentAbility.DamagePct > 0)
        {
            // Destructibles take only percentage damage; flat Damage and heals are ignored for
            // them.
            int damage = (int)(target.maxHP * CurrentAbility.DamagePct);
            Singleton<SeldeTor>.Instance.QueueDamage(target, damage, null, null);
        }
    }

    //Returns the value from the ability to show on ability info dialog
    public string GetAbilityValue(AbilityData currentAbility)
    {
        // Works on the ability passed in, not CurrentAbility, so no activation is needed. Each
        // check overwrites value, so the last positive field in this order wins: Damage 30 with
        // TurnBump 1 returns "1". With no positive field it returns an empty string.
        string value = string.Empty;

        if (currentAbility.Heal > 0)
        {
            value = currentAbility.Heal.ToString();
        }

        if (currentAbility.HealPct > 0)
        {
            // Percentage fields show as whole percents: HealPct 0.25 gives "25".
            value = ((int)(100f * currentAbility.HealPct)).ToString();
        }

        if (currentAbility.Damage > 0)
        {
            value = currentAbility.Damage.ToString();
        }

        if (currentAbility.DamagePct > 0)
        {
            value = ((int)(100f * currentAbility.DamagePct)).ToString();
        }

        if (currentAbility.AttackBonus > 0)
        {
            value = currentAbility.AttackBonus.ToString();
        }

        if (currentAbility.AttackBonusPct > 0)
        {
            value = ((int)(100f * currentAbility.AttackBonusPct)).ToString();
        }

        if (currentAbility.DefenseBonus > 0)
        {
            value = currentAbility.DefenseBonus.ToString();
        }

        if (currentAbility.DefenseBonusPct > 0)
        {
            value = ((int)(100f * currentAbility.DefenseBonusPct)).ToString();
        }

        if (currentAbility.AttackPenalty > 0)
        {
            value = currentAbility.AttackPenalty.ToString();
        }

        if (currentAbility.AttackPenaltyPct > 0)
        {
            value = ((int)(100f * currentAbility.AttackPenaltyPct)).ToString();
        }

        if (currentAbility.DefensePenalty > 0)
        {
            value = currentAbility.DefensePenalty.ToString();
        }

        if (currentAbility.DefensePenaltyPct > 0)
        {
            value = ((int)(100f * currentAbility.DefensePenaltyPct)).ToString();
        }

        if (currentAbility.RangeBonus > 0)
        {
            // Range values are truncated to whole numbers: 1.5 shows as "1".
            value = ((int)currentAbility.RangeBonus).ToString();
        }

        if (currentAbility.RangePenalty > 0)
        {
            value = ((int)currentAbility.RangePenalty).ToString();
        }

        if (currentAbility.IndicatorRangeBonus > 0)
        {
            value = currentAbility.IndicatorRangeBonus.ToString();
        }

        if (currentAbility.MassScaleUp > 0)
        {
            // Shown as a percentage of the original size: MassScaleUp 0.5 gives (int)(100 * 1.5) =
            // 150.
            value = ((int)(100 * (1 + currentAbility.MassScaleUp))).ToString();
        }

        if (currentAbility.MassScaleDown > 0)
        {
            // Shown as a percentage of the original size: MassScaleDown 0.2 gives (int)(100 * 0.8) =
            // 80.
            value = ((int)(100 * (1 - currentAbility.MassScaleDown))).ToString();
        }

        // TurnBump is checked last, so it wins over every other field.
        if (currentAbility.TurnBump > 0)
        {
            value = currentAbility.TurnBump.ToString();
        }

        return value;
    }

    //Returns the original value that is being affected by the ability (baased on the target passed in)
    public string GetBaseValueToApplyAbility(SeldeTorCharacter target)
    {
        // Reads CurrentAbility, so it needs an active ability. Like GetAbilityValue, the last
        // matching group wins, and it returns the target's current value of the stat that group
        // changes; heals and damage both report maxHP.
        string value = string.Empty;

        if (CurrentAbility.Heal > 0 || CurrentAbility.HealPct > 0 || CurrentAbility.Damage > 0 || CurrentAbility.DamagePct > 0)
        {
            value = target.maxHP.ToString();
        }

        if (CurrentAbility.AttackBonus > 0 || CurrentAbility.AttackBonusPct > 0 || CurrentAbility.AttackPenalty > 0 || CurrentAbility.AttackPenaltyPct > 0)
        {
            value = target.Attack.ToString();
        }

        if (CurrentAbility.DefenseBonus > 0 || CurrentAbility.DefenseBonusPct > 0 || CurrentAbility.DefensePenalty > 0 || CurrentAbility.DefensePenaltyPct > 0)
        {
            value = target.Defense.ToString();
        }

        if (CurrentAbility.RangeBonus > 0 || CurrentAbility.RangePenalty > 0)
        {
            value = target.RangeMod.ToString();
        }

        if (CurrentAbility.IndicatorRangeBonus > 0)
        {
            value = target.IndicatorRangeMod.ToString();
        }

        if (CurrentAbility.MassScaleUp > 0 || CurrentAbility.MassScaleDown > 0)
        {
            value = target.MassScale.ToString();
        }

        if (CurrentAbility.TurnBump > 0)
        {
            value = target.TurnBump.ToString();
        }

        return value;
    }

    //Returns the original value that is being affected by the ability (baased on the target passed in)
    public string GetBaseValueToApplyAbility(SeldeTorDestructible target)
    {
        // Only HP-related fields give a value for a destructible; every other ability yields an
        // empty string.
        string value = string.Empty;

        if (CurrentAbility.Heal > 0 || CurrentAbility.HealPct > 0 || CurrentAbility.Damage > 0 || CurrentAbility.DamagePct > 0)
        {
            value = target.maxHP.ToString();
        }

        return value;
    }

    //Resets values after ability has been processed
    public void FinishAbility()
    {
        // The source is told first, while CurrentSource still refers to it.
        CurrentSource.FinishAbility();
        // Only source and ability are reset; TargetList and TargetType keep their contents until
        // the next SelectTarget.
        CurrentSource = null;
        CurrentAbility = null;
    }

    //Triggers that ability has been selected
    public void ActivateAbility(SeldeTorCharacter source, int index)
    {
        CurrentSource = source;
        // The ability is picked by index from the source's own mCurrentAbilities.
        CurrentAbility = source.mCurrentAbilities[index];
        // Depending on the target kind this either starts the action immediately or leaves it
        // waiting for a SetTarget call.
        SelectTarget();
    }
}
