using UnityEngine;

/// <summary>
/// Bridges NGUI touch events on a character's collider to the player character it serves; for
/// enemies it only forwards taps as ability targets.
/// </summary>
public class SeldeTorCharacterTouchControl : MonoBehaviour {
	
	private SeldeTorCharacter _character;
	private SeldeTorCharacter_Player player;
	private SeldeTorCharacter_Enemy enemy;
	private float COLLIDER_RADIUS = 5f;
	
	static bool disableInput = false;
	
	public SeldeTorCharacter character
	{
		set 
		{
			// Anything that is not a player is cast to enemy, so a non-enemy value leaves both
			// player and enemy null while _character is still set.
			if(value is SeldeTorCharacter_Player)
				player = value as SeldeTorCharacter_Player;
			else
				enemy = value as SeldeTorCharacter_Enemy;
				
			_character = value;
		}
	}
	
	/// <summary>
	/// Gets or sets whether touch input on all characters is disabled.
	/// </summary>
	/// <returns>
	/// <c>true</c> if touch input is disabled; otherwise, <c>false</c>.
	/// </returns>
	public static bool DisableInput
	{
		get { return disableInput; }
		set 
		{
			disableInput = value;
			// Only turning input off cancels drags; turning it back on leaves every control idle
			// until a new press.
			if(disableInput)
			{
				// go through all the touch controls, and "cancel" any dragging they may have going on
				Object[] controls = GameObject.FindObjectsOfType(typeof(SeldeTorCharacterTouchControl));
				foreach(Object ctrl in controls)
				{
					SeldeTorCharacterTouchControl touchCtrl = ctrl as SeldeTorCharacterTouchControl;
					if(touchCtrl != null && touchCtrl.player != null) // it's the player's touch control, so tell it to cancel.
					{
						touchCtrl.player.OnDragCancel();
					}
				}
			}
		}
	}
	
	void Start()
	{
		// The collider size comes from this object's scale, so any scale set in the scene is
		// overwritten at start.
		transform.localScale = new Vector3(COLLIDER_RADIUS, COLLIDER_RADIUS, COLLIDER_RADIUS);
	}
	
	
	void OnPress(bool pressed)
	{
		if(disableInput)
			return;
		
		// Enemy controls react only to the press-down, so one tap sets one ability target and the
		// release is ignored.
		if(player == null && !pressed)
		{
			return;
		}
		
		if(Singleton<SeldeTor>.Instance.GetGameState() == SeldeTor.GameState.PlayerVictory || 
			(Singleton<SeldeTor>.Instance.GetGameState() == SeldeTor.GameState.EnemyVictory))
		{
			return;
		}
		

		//check if we are targetting an ability
		if(player != null && Singleton<SeldeTor>.Instance.GetGameState() != SeldeTor.GameState.AbilityTargetSelection)
		{
			player.OnPress(pressed);
		}else
		{
			AbilityProcessor.Instance.SetTarget(_character);
		}
	
	}
	
	void OnDragStart()
	{
		if(disableInput)
			return;
		
		if(player != null)
		{	
			player.OnDragStart();
		}
	}
	
	
	void OnDrag(Vector2 delta)
	{		
		if(disableInput)
			return;

		if(player != null)
		{
			player.OnDrag(delta);
		}
	}
	
	void OnDragEnd()
	{
		if(disableInput)
			return;
		
		if(player != null)
		{
			player.OnDragEnd();
		}
	}
	
	


}
