/*
 * Lazily creates one persistent Unity object that carries this component, and forwards plain
 * events, game events and error reports to Analytics.
 */
using UnityEngine;
using MiniJSON;
using Mobage;

using static BridaFenInterface;

public class BridaFenAnalytics : MonoBehaviour {
	
	private BridaFenManager.StatusCode mLastError = BridaFenManager.StatusCode.UNDEFINED;
	
	private static BridaFenAnalytics _analyticsObject = null;
	/// <summary>
	/// The first access creates a GameObject named BridaFenAnalyticsObject, adds this component and
	/// marks it DontDestroyOnLoad so it survives scene changes. Later accesses return the cached
	/// instance.
	/// </summary>
	public static BridaFenAnalytics BridaFenAnalyticsObject
	{
		get
		{
			if(_analyticsObject == null)
			{
				GameObject analyticsObject = new GameObject("BridaFenAnalyticsObject");
				_analyticsObject = analyticsObject.AddComponent <BridaFenAnalytics>();
				DontDestroyOnLoad(_analyticsObject);
			}
			return _analyticsObject;
		}
	}
	
	//Use this for initialization
	void Awake () 
	{

	}
	
	void Start () 
	{
				
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
	
	/////////////////////////////////
	
	public void ReportEvent(string eventString)
	{
		Analytics.reportEvent(eventString);
	}
	
	/// <summary>
	/// Empty eventId or payload becomes a single space, as does a null or empty playerState.
	/// eventId and payload must be non-null, since their Length is read.
	/// </summary>
	public void ReportGameEvent(string eventId, string payload, string playerState) 
	{
		if( eventId.Length == 0){
			eventId = " ";
		}

		if( payload.Length == 0){
			payload = " ";
		}

		if( playerState == null ){
			playerState = " ";
		}else if( playerState.Length == 0){
			playerState = " ";
		}

		Analytics.reportGameEvent(eventId,payload,playerState);
	}
	
	public void ReportErrorEvent(string error)
	{
		Analytics.reportErrorEvent(error);
	}
}
