/*
 * Sends deck card-assignment and deck-equip requests through Unity WWW coroutines that run on a
 * lazily created persistent component. Both request methods set the shared static state, clear
 * mLastError and start DoRequest. DoRequest waits up to 32 seconds, records CheckWWWResult in
 * mLastError and then calls deckCB. deckCB routes the reply by currentState to processAssign or
 * processEquip, which reset the state so DeckStatus stops reporting IN_PROGRESS.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using CyreRia;
using static BridaFenInterface;
using DeNAManager = BridaFenManager;
using AOTModelBridge;

public class DeNADeck : MonoBehaviour
{
	public delegate void DeckCallback(string response, bool error);

	private const string DECK_ASSIGN = "deck/assignCards";
	private const string DECK_EQUIP = "deck/equip";

	//************************************
	// DeNADeck specific things
	//************************************
	
	//DeNA INTERNALS!!! Specifically dealing with the Internal State of the DeNASDK

	private struct DeckState
	{
		public States currentState;
		public bool inProgress;

	}

	public enum States
	{
		STATE_NONE = 0,
		ASSIGNING_CARDS,
		EQUIP_CARDS
	}

	/// <summary>
	/// This state is static and single. A reply is routed by the state at the moment it arrives, so
	/// a second request started before the first reply redirects that first reply.
	/// </summary>
	private static DeckState mDeckState;

	private static DeNADeck _deckObject = null;

	private static DeNAManager.StatusCode mLastError = DeNAManager.StatusCode.UNDEFINED;
	
	public static DeNADeck DeNADeckObject
	{
		get
		{
			if (_deckObject == null)
			{
				GameObject aux = new GameObject("DeNADeckObject");
				
				_deckObject = aux.AddComponent<DeNADeck>();
				
				DontDestroyOnLoad(_deckObject);
			}									

			return _deckObject;
		}		
	}

	/// <summary>
	/// Neither the error flag nor the response text is inspected here. A failure shows only through
	/// mLastError, which DoRequest sets before calling this method.
	/// </summary>
	private static void deckCB(string response, bool error)
	{
		switch(mDeckState.currentState)
		{
		case States.ASSIGNING_CARDS:
				processAssign(response);
			break;
		case States.EQUIP_CARDS:
				processEquip(response);
			break;
		default:
			break;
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

	public static DeNAManager.StatusCode DeckStatus()
	{
		if (!mDeckState.inProgress)
		{
			return mLastError;
		}
		
		return DeNAManager.StatusCode.IN_PROGRESS;
	}

	public static void RequestDeckAssignCards(Dictionary<string, int> data)
	{
		DeckCallback call_back = (DeckCallback) deckCB;
		mDeckState.currentState = States.ASSIGNING_CARDS;
		mDeckState.inProgress = true;
		
		mLastError = DeNAManager.StatusCode.UNDEFINED;

		String url = DeNAManager.GetInstance().ServerURL + DECK_ASSIGN;
		// The values go into the query string as integers without encoding. A missing stageId,
		// deckId or gamerCardIds key throws KeyNotFoundException before any request is sent, which
		// leaves inProgress true.
		url += "?stageId=" + data["stageId"];
		url += "&deckId=" + data["deckId"];
		url += "&gamerCardIds=" + data["gamerCardIds"];

		DeNADeckObject.StartCoroutine(DoRequest(call_back, url));
	}

	public static void RequestDeckEquip(Dictionary<string, int> data)
	{
		DeckCallback call_back = (DeckCallback) deckCB;
		mDeckState.currentState = States.EQUIP_CARDS;
		mDeckState.inProgress = true;

		mLastError = DeNAManager.StatusCode.UNDEFINED;

		String url = DeNAManager.GetInstance().ServerURL + DECK_EQUIP;
		WWWForm form = new WWWForm();
		// Only deckId is read from the dictionary, and it is sent as a POST form field.
		form.AddField("deckId", data["deckId"]);
		
		DeNADeckObject.StartCoroutine(DoRequest(call_back, url, form));
	}

	private static void processAssign(string response)
	{
		mDeckState.currentState = States.STATE_NONE;
		mDeckState.inProgress = false;
	}
	
	private static void processEquip(string response)
	{
		mDeckState.currentState = States.STATE_NONE;
		mDeckState.inProgress = false;
	}
	
	private static IEnumerator DoRequest(DeckCallback callBack, string uri)
	{
		WWW www = new WWW(uri);
		
		yield return DeNADeckObject.StartCoroutine(CheckTimeout(www, 32f));

		// This runs after a download that either completed or timed out, so CheckWWWResult decides
		// how an unfinished request is reported.
		mLastError = DeNAManager.GetInstance().CheckWWWResult(www);
		
		if(mLastError == DeNAManager.StatusCode.SUCCESS)
		{
			callBack(www.text, false);
		}
		else
		{
			callBack(string.Empty, true);
		}
	}
	private static IEnumerator DoRequest(DeckCallback callBack, string uri, WWWForm form)
	{
		WWW www = new WWW(uri, form);
		
		yield return DeNADeckObject.StartCoroutine(CheckTimeout(www, 32f));
		
		mLastError = DeNAManager.GetInstance().CheckWWWResult(www);

		if(mLastError == DeNAManager.StatusCode.SUCCESS)
		{
			callBack(www.text, false);
		}
		else
		{
			callBack(string.Empty, true);
		}
	}

	/// <summary>
	/// Polls once per frame. For a request made at Time.time 10.0, the loop exits on the first
	/// frame after 42.0 even if the download is unfinished. One more frame is yielded either way.
	/// </summary>
	private static IEnumerator CheckTimeout(WWW www, float timeout) {
		float requested = Time.time;
		while (!www.isDone)
			if (Time.time - requested > timeout)
				break;
			else
				yield return null;
		yield return null;
	}
}
