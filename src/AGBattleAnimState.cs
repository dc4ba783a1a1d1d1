/*
 * Drives per-frame upkeep of a character's Animator. It fires a Fidget trigger at random 5–10
 * second intervals unless the parent character is in a tutorial. It also clears one-shot bool
 * parameters once the animator reaches the state each one drives, so they act like triggers. State
 * hashes are computed once when the fields initialize and are compared each Update with the
 * layer-0 current and next states. ResetAllParameters clears the combat bools on demand.
 */
using UnityEngine;

public class AGBattleAnimState : MonoBehaviour {
	
	public Animator anim;
	
	/// <summary>
	/// These full-path hashes are compared with AnimatorStateInfo.nameHash in Update, so they must
	/// match the controller's layer and state names exactly.
	/// </summary>
	private int shootIdx = Animator.StringToHash("Base Layer.Shoot");
	
	private int hrIdx = Animator.StringToHash("Base Layer.HR");
	
	private int waitIdx = Animator.StringToHash("Base Layer.Aiming");
	
	private int idleIdx = Animator.StringToHash("Base Layer.Idle");
	
	private int landIdx = Animator.StringToHash("Base Layer.Land");
	
	private int splatIdx = Animator.StringToHash("Base Layer.Splat");
	
	private int fallIdx = Animator.StringToHash("Base Layer.Fall");
	
	private int deathIdx = Animator.StringToHash("Base Layer.Death");
	
	private int victoryIdx1 = Animator.StringToHash("Base Layer.Victory1");
	
	private int victoryIdx2 = Animator.StringToHash("Base Layer.Victory2");
	
	private int victoryIdx3 = Animator.StringToHash("Base Layer.Victory3");
	
	private int victoryIdx4 = Animator.StringToHash("Base Layer.Victory4");
	
	private SeldeTorCharacter mThisCharacter;
	
	// fidget idle
	private float fidgetTimer = 0f;
	private bool stopFidget = false; // set to true while the character is in a tutorial
	private float rnd = 5f; // random range 5 - 10
	
	// Use this for initialization
	void Start () {
		anim = GetComponent<Animator>();
		// Expects the Animator on a child of the character. A parent without SeldeTorCharacter
		// leaves this null, which Update tolerates.
		mThisCharacter = transform.parent.GetComponent<SeldeTorCharacter>();
	}
	
	// Update is called once per frame
	void Update () {
		// The timer runs even while the animator is missing, so a fidget can fire on the first
		// frame the animator is usable.
		fidgetTimer += Time.deltaTime;
		
		// defensive code to avoid exception
		if (anim == null)
			return;
		if (anim.runtimeAnimatorController == null)
			return;
		
		if (mThisCharacter != null)
		{
			// Nothing here sets stopFidget back to false, so fidgeting stays off for this
			// component once a tutorial is seen.
			if (mThisCharacter.InTutorial == true)
			{
				stopFidget = true;
			}
		}
		
		if( stopFidget == false ) {
			// Example: with rnd at 7.3 the trigger fires after 7.3 s, then a fresh 5–10 s interval
			// is drawn.
			if( fidgetTimer >= rnd ) {
				// set Fidget
				if( anim.GetBool("Fidget") == false )
					anim.SetTrigger("Fidget");
				
				fidgetTimer = 0;
				rnd = Random.Range(5f, 10f);
				
			} else {
				// reset Fidget
				if( anim.GetBool("Fidget") == true )
					anim.SetBool("Fidget", false);
			}
		}
		
		// **combat related
		
		AnimatorStateInfo currentState = anim.GetCurrentAnimatorStateInfo(0);
		// The next state's hash is zero unless a transition is in progress, so the Idle check
		// below matches only during a transition.
		int tIDCurr = currentState.nameHash;
		AnimatorStateInfo nextState = anim.GetNextAnimatorStateInfo(0);
		int tIDNext = nextState.nameHash;
		
		// Reaching Shoot or HR consumes these requests, so the state machine does not re-enter
		// those states from the same flags.
		if( tIDCurr == hrIdx || tIDCurr == shootIdx) {
			anim.SetBool ("Shoot", false);
			anim.SetBool ("PullOut", false);
			anim.SetBool ("Aim", false);
			anim.SetBool ("HitReaction", false);
		}
		
		// These are tested on the next state, so they clear as soon as a transition into Idle
		// begins rather than after it ends.
		if( tIDNext == idleIdx ) {
			anim.SetBool ("Cancel", false);
			anim.SetBool ("PullOut", false);
			anim.SetBool ("Aim", false);
		}
		
		if( tIDCurr == landIdx )
			anim.SetBool ("Land", false);
		
		if( tIDCurr == fallIdx ) {
			anim.SetBool("Fall", false);
		} else if( tIDCurr == splatIdx ) {
			anim.SetBool ("Splat", false);
		}
		
		if( tIDCurr == deathIdx )
			anim.SetBool ("Death", false);
		
		// Any of the four victory states resets the selector to 0, so it no longer points at a
		// variant.
		if( tIDCurr == victoryIdx1 || tIDCurr == victoryIdx2 || tIDCurr == victoryIdx3 || tIDCurr == victoryIdx4 ) {
			anim.SetInteger("VictoryVariation", 0 );
		}
		
		if( tIDCurr == idleIdx ) {
			anim.SetBool ("BackToIdle", false);
		}
		
	}
	
	/// <summary>
	/// anim must already be set by Start or the inspector. Fidget, HitReaction, Death and
	/// BackToIdle are left as they are.
	/// </summary>
	public void ResetAllParameters() {
		anim.SetBool("Aim", false);
		anim.SetBool("Fall", false);
		anim.SetBool("Splat", false);
		anim.SetBool("Cancel", false);
		anim.SetBool("PullOut", false);
		anim.SetBool("Land", false);
		anim.SetBool("Shoot", false);
		anim.SetInteger("VictoryVariation", 0 );
	}
}
