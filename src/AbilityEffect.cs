/*
 * Plain data holder pairing an ability's data with a duration count; it has no methods.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class AbilityEffect {
    public AbilityData mAbility = null;
    public int mCurrentDuration = 0;
}
