using UnityEngine;

public class APBattleStage : MonoBehaviour
{
	static APBattleStage g_battleStage = null;
	
	public GameObject enemyBuilding;
	
	public Transform P1POS;
	public Transform P2POS;
	
	public EdgeCollider2D ShipCollider;
	
	
	void Awake()
	{
		// The first instance wins; later ones never replace it, and nothing here clears it on
		// destroy.
		if (g_battleStage == null)
		{
			g_battleStage = this;
		}	
	}
	
	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
	
	public static APBattleStage GetInstance()
	{
		return g_battleStage;
	}
}
