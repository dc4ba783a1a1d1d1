/*
 * Builds walkable paths through each world's map nodes and draws footstep markers along
 * quest-to-quest segments that are already cleared. It also plays the reward sequence after the
 * player returns from a quest. Init must run first: it fills mPaths and mNumStepsToNextNode,
 * places the static markers, and records the skulls gained and the segment to animate. BeginAnims
 * then locks UI input and runs PlayAllAnims, which reveals the gained skulls, walks markers to the
 * next node, flashes that node and unlocks input. Every spawned marker is kept in mSpawnedHashes
 * so Reset can destroy them all.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class APMapPath : Singleton<APMapPath> {

	public GameObject clearPrefab;
	
	public GameObject starPrefab;
	
	public GameObject stepPrefab;
	public AudioClip stepSound;
	
	public GameObject flashPrefab;
	
	private PlayerInfoScript mPlayerInfo;
	
	public float NodeSpacing;
	
	public float SkullAppearDelay;
	
	public float PathStepDelay;
	
	private int mStarsGained = 0;
	private int mPathAnimStart = -1; 		// if != -1, the index of QuestData that will do path animation
	
	private List<GameObject> mSpawnedHashes = new List<GameObject>();
	private GameObject mHashSource = null;
	
	private List<Transform>[] mPaths = null;
	private List<int>[] mNumStepsToNextNode = null;
	
	public bool IsInProgress() {
		return mInProgress;
	}
	
	private bool mInProgress = false;
	
	private QuestData mJustLeftQuest = null;
	
	public void Init()
	{
		mPlayerInfo = PlayerInfoScript.GetInstance();

		// There is one list per world group; other methods index these arrays with World - 1.
		mPaths = new List<Transform>[Singleton<QuestMapController>.Instance.MapNodeGroups.Count];
		mNumStepsToNextNode = new List<int>[Singleton<QuestMapController>.Instance.MapNodeGroups.Count];
		for (int i=0; i<Singleton<QuestMapController>.Instance.MapNodeGroups.Count; i++)
		{
			mPaths[i] = new List<Transform>();
			mNumStepsToNextNode[i] = new List<int>();
			
			Transform prevGizmoTransform = null;
			
			for (int j=0; j<Singleton<QuestMapController>.Instance.MapNodeGroups[i].childCount; j++)
			{
				Transform prevPrevGizmoITransform = prevGizmoTransform;
				
				prevGizmoTransform = Singleton<QuestMapController>.Instance.MapNodeGroups[i].GetChild(j);
				
				Gizmo gizmo = prevGizmoTransform.GetComponent<Gizmo>();
				if (gizmo != null)
				{
					mPaths[i].Add(gizmo.transform);
				}
				
				if (prevPrevGizmoITransform != null)
				{
					// Steps are counted between every pair of consecutive children, whether or not
					// either child has a Gizmo. Example: children 3.2 units apart with NodeSpacing
					// 0.5 give (int)6.4 = 6 steps.
					float distance = Vector3.Distance(prevPrevGizmoITransform.position, prevGizmoTransform.position);
					mNumStepsToNextNode[i].Add( (int)(distance / NodeSpacing) );
				}
			}
		}
		
		// With nothing completed, no markers or animations are set up, though the paths above are
		// still built.
		if (mPlayerInfo.SaveData.TopCompletedQuestIndex == 0) 
			return;
		
		mJustLeftQuest = mPlayerInfo.StateData.mCurrentActiveQuest;
		
		if (mJustLeftQuest != null && !mJustLeftQuest.IsPvp 
			&& mPlayerInfo.StateData.prevStarCount >= 0)
		{
			int currentStars = mPlayerInfo.GetQuestStars(mJustLeftQuest.QuestIndex);
			mStarsGained = currentStars - mPlayerInfo.StateData.prevStarCount;
			// Skulls earned since the last visit are hidden here so QuestClearAction can reveal
			// them one at a time; World is 1-based.
			for (int i=mPlayerInfo.StateData.prevStarCount; i < currentStars; i++)
			{
				Singleton<QuestMapController>.Instance.MapNodes[mJustLeftQuest.World-1][mJustLeftQuest.QuestIndexInWorld].SkullSprites[i].enabled = false;
			}
		}
		
		// This is true only on the quest's first clear. In that case idxEnd drops by one, so the
		// static pass draws one segment fewer.
		bool mJustCleared = (mStarsGained > 0 && mPlayerInfo.StateData.prevStarCount == 0);
		
		int idxEnd = mPlayerInfo.SaveData.TopCompletedQuestIndex;
		
		if (mJustCleared)
			idxEnd -= 1;
		
		PlaceHashForCleared(idxEnd);
			
		
		// draw path between nodes that are already cleared
		
		QuestData clearedQuest = QuestDataManager.Instance.GetDataByIndex(idxEnd);
		QuestData maybeNextQuest = QuestDataManager.Instance.GetDataByIndex(idxEnd+1);
		
		if (mStarsGained > 0 && mPlayerInfo.StateData.prevStarCount == 0 
			&& maybeNextQuest != null
			&& mJustLeftQuest.World == maybeNextQuest.World)
		{
			// The walk is animated only when the next quest is in the same world as the quest just
			// left.
			mPathAnimStart = clearedQuest.QuestIndex - 1;
		}
		
		if (mPathAnimStart != -1 || mStarsGained > 0)
		{
			// This stays true until PlayAllAnims finishes or Reset runs, and IsInProgress reports
			// it.
			mInProgress = true;
		}
	} 
	
	public void Reset()
	{
		mStarsGained = 0;
		mPathAnimStart = -1;
		mInProgress = false;
		
		foreach (GameObject hash in mSpawnedHashes)
		{
			// Detaching takes the marker out of the hierarchy at once, because Destroy only takes
			// effect at the end of the frame.
			hash.transform.parent = null;
			Destroy(hash);
		}
		
		mSpawnedHashes.Clear();
	}
	
	void PlaceHashForCleared(int endIdx)
	{
		for (int i=0; i<endIdx; i++)
		{
			QuestData clearedQuest = QuestDataManager.Instance.GetDataByIndex(i);
		
			QuestData nextQuest = QuestDataManager.Instance.GetDataByIndex(i+1);
			
			// draw hash only in the same world
			if (nextQuest == null || clearedQuest.World != nextQuest.World)
				continue;
				
			int worldIdx = clearedQuest.World - 1;
			int questInWorldIdx = clearedQuest.QuestIndexInWorld;
			
			Transform[] path = mPaths[worldIdx].ToArray();
			
			// Node k of a world sits at k/(n-1) along its path. Example: with 5 nodes, quest 1
			// spans 0.25 to 0.5, and 6 segments put markers at 0.25, 0.29 … 0.46, stopping short
			// of the next node.
			float startPct = questInWorldIdx / (float)(path.Length - 1);
			float endPct = (questInWorldIdx + 1) / (float)(path.Length - 1);
			
			
			int segments = mNumStepsToNextNode[worldIdx][questInWorldIdx];
			
			for (int j=0; j<segments; j++)
			{
				float percentage = startPct + (j/(float)segments)*(endPct - startPct);
				
				PutNodeOnPath(percentage, path);
			}
		}
	}
	
	public void BeginAnims()
	{
		// Input stays locked until PlayAllAnims reaches its end.
		UICamera.LockInput();
		
		StartCoroutine(PlayAllAnims());
	}
	
	private IEnumerator PlayAllAnims()
	{
		if (mStarsGained > 0)
		{
			// Each nested coroutine is awaited, so the skull reveal finishes before the path walk
			// starts.
			yield return StartCoroutine(QuestClearAction());
		}
		if (mPathAnimStart != -1) 
		{
			yield return StartCoroutine(HashWalkToNextIcon(mPathAnimStart));
			
			// The node at the end of the walked segment is shown and pulsed.
			NextQuestFlash(mPathAnimStart+1);
		}
		
		UICamera.UnlockInput();
		
		mInProgress = false;
	}  
	
	private IEnumerator QuestClearAction()
	{	
		QuestMapNode currentNode = Singleton<QuestMapController>.Instance.MapNodes[mJustLeftQuest.World-1][mJustLeftQuest.QuestIndexInWorld];
		
		SLOTGame.InstantiateFX(clearPrefab, currentNode.transform.position, clearPrefab.transform.rotation);
		
		// One SkullAppearDelay passes before the first skull and another after each skull.
		yield return new WaitForSeconds(SkullAppearDelay);
		
		for (int i=mPlayerInfo.StateData.prevStarCount; i < mPlayerInfo.StateData.prevStarCount + mStarsGained; i++)
		{
			UISprite skullSprite = currentNode.SkullSprites[i];
			
			skullSprite.enabled = true;
			iTween.PunchScale(skullSprite.gameObject, iTween.Hash("amount", Vector3.one, "time", 1.0f));
			
			GameObject starObj = SLOTGame.InstantiateFX(starPrefab, skullSprite.transform.position, starPrefab.transform.rotation) as GameObject;
			// Parented under the node so the star moves with it.
			starObj.transform.parent = currentNode.gameObject.transform;
			
			
			yield return new WaitForSeconds(SkullAppearDelay);
		}
	}
	
	private IEnumerator HashWalkToNextIcon(int startIdx) {
		QuestData thisQuest = QuestDataManager.Instance.GetDataByIndex(startIdx);
		
		int worldIdx = thisQuest.World - 1;
		int questInWorldIdx = thisQuest.QuestIndexInWorld;
		
		Transform[] path = mPaths[worldIdx].ToArray();
		
		float startPct = questInWorldIdx / (float)(path.Length - 1);
		float endPct = (questInWorldIdx + 1) / (float)(path.Length - 1);
		
		
		int segments = mNumStepsToNextNode[worldIdx][questInWorldIdx];
		
		for (int i=0; i<segments; i++)
		{
			float percentage = startPct + (i/(float)segments)*(endPct - startPct);
			
			PutNodeOnPath(percentage, path);
			
			// One step sound plays per marker, and markers are spaced by PathStepDelay.
			SLOTGameSingleton<SLOTAudioManager>.GetInstance().PlayOneShot(stepSound);
			
			yield return new WaitForSeconds(PathStepDelay);
		}
		
		
	}
	
	private void NextQuestFlash(int questIdx)
	{	
		QuestData thisQuest = QuestDataManager.Instance.GetDataByIndex(questIdx);
		
		QuestMapNode node = Singleton<QuestMapController>.Instance.MapNodes[thisQuest.World-1][thisQuest.QuestIndexInWorld];
		
		node.Show();
		
		Vector3 scaleAmt = new Vector3(0.5f, 0.5f, 0.5f);
		iTween.PunchScale(node.NodeSprite.gameObject, iTween.Hash("amount", scaleAmt, "time", 1.5f, "easeType", "easeOutCubic"));
		
		GameObject flashObj = (GameObject)Instantiate(flashPrefab, node.transform.position, flashPrefab.transform.rotation);
		
		// sound
		if (flashObj != null)
		{
			AudioSource flashSource = flashObj.GetComponent<AudioSource>();
			if (flashSource != null)
			{
				SLOTGameSingleton<SLOTAudioManager>.GetInstance().PlaySound(flashSource);
			}
		}
	}
	
	private void PutNodeOnPath(float percentage, Transform[] path)
	{
		GameObject nodeObj = Instantiate(stepPrefab) as GameObject;
		
		// The marker goes under the same parent as the path nodes, and its scale is reset after
		// reparenting.
		nodeObj.transform.parent = path[0].parent;
		nodeObj.transform.localScale = Vector3.one;
		
		iTween.PutOnPath(nodeObj, path, percentage);
		// Facing a point 5% further along the path turns each marker toward the direction of
		// travel.
		nodeObj.transform.LookAt(iTween.PointOnPath(path, percentage+0.05f));
		
		mSpawnedHashes.Add(nodeObj);
	}
	
	void OnDrawGizmos()
	{
		// mPaths stays null until Init runs, for example in the editor before play.
		if (mPaths == null) return;
		
		foreach (List<Transform> path in mPaths)
		{
			if (path != null)
			{
				iTween.DrawPath(path.ToArray());
			}
		}
	}
	
	void OnDestroy() {
		// The shared singleton reference is cleared only if it still points at this instance.
		if (m_Instance == this) m_Instance = null;
	}
	
	
	
}
