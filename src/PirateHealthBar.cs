/*
 * Draws a health bar with two fills. MainBar eases toward the target health every frame. After
 * damage, DamageBar keeps its old fill for DamageBarDelay seconds and then drains at
 * DamageBarSpeed per second until it meets the target. SetHealth sets the target and either starts
 * that delay or snaps both bars to it at once.
 */
using UnityEngine;



public class PirateHealthBar : MonoBehaviour 
{
   
    public UISprite MainBar;
    public UISprite DamageBar;

    public float HealthBarLerpSpeed = 5.0f;
    public float DamageBarDelay = 2.0f;
    public float DamageBarSpeed = 0.7f;

    float mTargetHealth = 1.0f;
    /// <summary>
    /// -1 means no delay is running; any other value is the seconds left before DamageBar starts
    /// draining.
    /// </summary>
    float mDamageBarTimer = -1.0f;

	// Use this for initialization
	void Start () 
    {
	
	}
	
	// Update is called once per frame
	void Update () 
    {

        // At 60 fps, t is about 0.083, so the bar closes roughly 8% of the remaining gap each
        // frame.
        MainBar.fillAmount = Mathf.Lerp(MainBar.fillAmount, mTargetHealth, Time.deltaTime * HealthBarLerpSpeed);

        if (mDamageBarTimer == - 1)
        {
            DamageBar.fillAmount -= Time.deltaTime * DamageBarSpeed;

            // The clamp stops the drain at the target. If the target is above DamageBar's fill, as
            // after regen, the fill jumps up to it.
            if (DamageBar.fillAmount < mTargetHealth)
            {
                DamageBar.fillAmount = mTargetHealth;
            }
        }
        else
        {
            mDamageBarTimer -= Time.deltaTime;

            if (mDamageBarTimer <= 0.0f)
            {
                mDamageBarTimer = -1.0f;
            }
        }
	}

    /**
     * Returned true if health was a result of damage rather than regen
     * */
    public bool SetHealth(float value, bool playDamageAnimation)
    {
        // Compared against the previous target, not the fill currently shown.
        bool wasDamaged = value < mTargetHealth;

        mTargetHealth = value;

        if (playDamageAnimation)
        {
            mDamageBarTimer = DamageBarDelay;
        }
        else
        {
            DamageBar.fillAmount = mTargetHealth;
            MainBar.fillAmount = mTargetHealth;

            mDamageBarTimer = -1.0f;
        }

        return wasDamaged;

    }
}
