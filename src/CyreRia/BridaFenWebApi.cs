/*
 * Sends OAuth-signed text requests and plain GET downloads through ThreadManager worker jobs, and
 * returns results through static callbacks. GetResponseSimple stores the cookie, params, callback
 * and caller in static fields, then queues a job. The worker runs GetResponseSimpleThread, which
 * copies the manager's last error into gLastError. requestCallback then sorts any failure into a
 * ServerResultCode through RequestErrorDialog, which sets fields under a lock for the main thread
 * to read. Because all of this state is static, requests must be issued one at a time.
 */
using UnityEngine;
using System;
using System.Net;
using System.Net.Security;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using static BridaFenInterface;

namespace CyreRia
{
	public class BridaFenWebApi
	{
		public delegate void resultCallback(string res);
		/// <summary>
		/// The cookie and params are captured on the calling thread and read later by the worker in
		/// GetResponseSimpleThread.
		/// </summary>
		private static CookieCollection gCookie;
		private static string gParam;
		private static string gCallerName;
		private static resultCallback gResultCB;
		public static LogInfo gLogInfo = new LogInfo();
		/// <summary>
		/// Written by the worker-side methods and read by the callbacks. For the download path, an
		/// empty value means success.
		/// </summary>
		private static string gLastError = string.Empty;
		public static UnityEngine.Object gLogSyncObj = new UnityEngine.Object();
		public static UnityEngine.Object gResultObj = new UnityEngine.Object();
		public static string gErrorMsg = string.Empty;
		public static ServerResultCode gResultCode = ServerResultCode.Uninitialized;
		/// <summary>
		/// Set to Uninitialized while a request is pending, then to Success or UnknownError once
		/// its callback runs.
		/// </summary>
		public static ServerResultCode gAccessResultCode = ServerResultCode.Uninitialized;
		public static TransactionResult gResultData = null;
		public static TransactionResult gResultDataSave = null;
		/// <summary>
		/// Cleared on each request and retry. If it is true when the callback runs, any failure is
		/// reported as DontGoBack.
		/// </summary>
		public static bool gFocusOut = false;
		// 通信エラーシミュレータ用ランダムシード
		private static int random1 = 0;
		/// <summary>
		/// Both values are rolled in 0..99 on each GetResponseSimple call and read only by the
		/// error simulator.
		/// </summary>
		private static int random2 = 0;
		
		/////////////////////////////////////////////////////////////////////////////
		//
		// シンプルレスポンス取得
		//
		/////////////////////////////////////////////////////////////////////////////
		public static string GetResponse(string uri, string accessType, CookieCollection cookie, string verifier, string fbid = null, string fbtoken = null)
		{
			// Acquires an access token synchronously on the caller's thread with HMAC-SHA1 signing
			// and returns the manager's result unchanged.
			OAuth.Manager manager = new OAuth.Manager();
			
			manager["consumer_key"] = "YOUR_CONSUMER_KEY";
			manager["consumer_secret"] = "YOUR_CONSUMER_SECRET";
			manager["signature_method"] = "HMAC-SHA1";
			string res = manager.AcquireAccessToken(uri, accessType, verifier, cookie, fbid, fbtoken);
			
			return res;
		}


		////////////////////////////////////////////////////////////////////////////
		//
		// シンプルレスポンス取得
		//
		////////////////////////////////////////////////////////////////////////////
		// マルチスレッドのコールバック
		public static void requestCallback(ThreadManager.AccessJob job)
		{
			int checkError = 0;	// 通信エラーシミュレータ用

			// [BridaFen]-C001-通信エラーシミュレータ-1/S
			double errorProbabilityInt = KeyValuesDataManager.Instance.GetCommunicationErrorProbabulity();
			// A probability of 0.25 gives 25, so random1 values 0..24 (25 of 100) trigger a
			// simulated failure.
			int errorProbabilityPercentage = (int)(errorProbabilityInt * 100.0);
			
			if( DebugFlagsScript.GetInstance()._ServerSwitch_ProbablisticConnectionFail == true && random1 < errorProbabilityPercentage) {
				// random2 0..49 sets checkError 1, which routes into the version-mismatch branch.
				// 50..99 sets 2, which falls to the generic JSON branch and yields ConnectionError
				// with the message "Simulated Error".
				if (random2 < 50) {
					gLastError = "{\"message\" : \"Simulated Error\"}";
					checkError = 1;
				} else if (random2 < 100) {
					gLastError = "{\"message\" : \"Simulated Error\"}";
					checkError = 2;
				}
				// Clearing the flag makes the simulation fire once until it is set again.
				DebugFlagsScript.GetInstance()._ServerSwitch_ProbablisticConnectionFail = false;
			}
			// [BridaFen]-C001-通信エラーシミュレータ-1/E

			// スレッドから取得したデータを一度ここに落とす
			string res = job.AccessResult;
			gAccessResultCode = ServerResultCode.Uninitialized;
			// A failure is either an empty response or a simulated error.
			if (res.Length == 0 || checkError != 0)
			{
				// net response log
				lock (gLogSyncObj)
				{
					gLogInfo.mRequest = true;
					gLogInfo.mCaller = gCallerName;
					gLogInfo.mType = LogType.ErrorReceive;
					gLogInfo.mJson = gLastError;
				}

				string errorMsg = gLastError;
				// Every branch matches text in the error, so earlier checks win. For example, text
				// containing both "(412)" and "(503)" becomes NewPatchToDownload.
				if (gFocusOut)
				{
					RequestErrorDialog(ServerResultCode.DontGoBack, "focus out");
				}
				else if (errorMsg.Contains("Invalid signature"))
				{
					RequestErrorDialog(ServerResultCode.UnrecoverableError, string.Empty);
				}
				else if (errorMsg.Contains("(412)"))
				{
					RequestErrorDialog(ServerResultCode.NewPatchToDownload, string.Empty);
				}
				else if(errorMsg.Contains("(409)") || checkError == 1)
				{
					// message and masterdata info is  included
					if( errorMsg.Contains("{") && errorMsg.Contains("}")) {
						// Anything before the first brace is dropped before parsing. If the JSON
						// has masterDataVersion, it is stored into BridaFenLogin.MasterVersionNo
						// before the mismatch is reported.
						int index = errorMsg.IndexOf ("{");
						string json = errorMsg.Substring(index);
						Dictionary<string, object> dict = (Dictionary<string, object>)MiniJSON.Json.Deserialize(json);
						string message = errorMsg;
						
						if(dict != null && dict.ContainsKey("masterDataVersion")){
							int masterDataVersion = Convert.ToInt32(dict["masterDataVersion"]);
							BridaFenLogin.MasterVersionNo = masterDataVersion;
						}
					}
					
					RequestErrorDialog(ServerResultCode.ServerVersionMismatch, string.Empty);
				}
				else if (errorMsg.Contains("(503)") || errorMsg.Contains("Service Unavailable"))
				{
					RequestErrorDialog(ServerResultCode.MaintenanceMode, string.Empty);
				}
				else if (errorMsg.Contains("504") || errorMsg.Contains("Gateway Time-out") || errorMsg.Contains("502") || errorMsg.Contains("Bad Gateway"))
				{
					RequestErrorDialog(ServerResultCode.UnknownError, string.Empty);
				}
				else if (errorMsg.Contains("{") && errorMsg.Contains ("}"))
				{
					int index = errorMsg.IndexOf ("{");
					string json = errorMsg.Substring(index);
					Dictionary<string, object> dict = (Dictionary<string, object>)MiniJSON.Json.Deserialize(json);
					string message = errorMsg;

					// Format python error massage
					if (dict != null && dict.ContainsKey ("message"))
					{
						message = Convert.ToString (dict["message"]);
					}
					// Format Maintenance(503) error python massage
					else if (dict != null && dict.ContainsKey("reason"))
					{
						// errorMsg is replaced by the reason, so the ConflictError test below
						// checks the reason here and the raw error otherwise. The message becomes
						// the text before the first newline. With no newline, or one at index 0,
						// it stays the full original error.
						errorMsg = Convert.ToString(dict["reason"]);
						int index_formating = errorMsg.IndexOf ("\n");

						if(index_formating != -1 && index_formating != 0)
						{
							message = errorMsg.Substring(0, errorMsg.IndexOf ("\n"));
						}
					}

					// A ConflictError is treated as a version mismatch, and the master data
					// version is updated when present.
					if(errorMsg.Contains("ConflictError"))
					{
						if(dict.ContainsKey("masterDataVersion")) 
						{
							int masterDataVersion = Convert.ToInt32(dict["masterDataVersion"]);
							BridaFenLogin.MasterVersionNo = masterDataVersion;
						}
				
						RequestErrorDialog(ServerResultCode.ServerVersionMismatch, message);
					}
					else
					{
						RequestErrorDialog(ServerResultCode.ConnectionError, message);
					}
				}
				else
				{
					RequestErrorDialog(ServerResultCode.ConnectionError, errorMsg);
				}

				// After any failure the access code is UnknownError, whatever code was passed to
				// the dialog.
				gAccessResultCode = ServerResultCode.UnknownError;
			}
			else
			{
				// net response log
				lock (gLogSyncObj)
				{
					gLogInfo.mRequest = true;
					gLogInfo.mCaller = gCallerName;
					gLogInfo.mType = LogType.ReceiveJson;
					gLogInfo.mJson = res;
				}
				gAccessResultCode = ServerResultCode.Success;
			}

			// The callback runs on both success and failure with the job's raw result. Callers
			// should check gAccessResultCode rather than whether the string is empty.
			gResultCB(job.AccessResult);
		}
		
		/// <summary>
		/// This only records the code and message under gResultObj. Nothing here displays a dialog.
		/// </summary>
		public static void RequestErrorDialog(ServerResultCode error, string msg)
		{
			// エラーをメインスレッドに伝達
			lock (gResultObj)
			{
				gResultCode = error;
				gErrorMsg = msg;
			}
		}
		
		// マルチスレッドでアクセス
		public static void GetResponseSimple(resultCallback cb
												, string caller
												, string uri
												, string accessType
												, string additional = null)
		{
			// All shared state is set before the job is queued, so the worker sees this request's
			// cookie and params.
			gFocusOut = false;
			gCookie = BridaFenManager.GetInstance().GetCookie();
			gParam = BridaFenManager.GetInstance().GetParams();
			gResultCB = cb;
			gCallerName = caller;

			// [BridaFen]-C001-通信エラーシミュレータ-2/S
			// 乱数を発生させる
			random1 = UnityEngine.Random.Range(0, 100);
			random2 = UnityEngine.Random.Range(0, 100);
			// [BridaFen]-C001-通信エラーシミュレータ-2/E
			
			// request千知信要求をマルチスレッドに経由し送信
			if (additional != null)
			{
				// net request log
				lock (gLogSyncObj)
				{
					// The send log is written only when a request body exists.
					gLogInfo.mRequest = true;
					gLogInfo.mCaller = caller;
					gLogInfo.mType = LogType.SendJson;
					gLogInfo.mJson = additional;
				}
			}
			gAccessResultCode = ServerResultCode.Uninitialized;
			ThreadManager.ThreadManagerObject.RequestAccess(requestCallback, uri, accessType, additional);
		}
		
		// エラー後のリトライ用
		public static void RetryResponseSimple()
		{
			// The retry re-runs the job ThreadManager kept, with the static cookie, params and
			// callback left unchanged.
			gFocusOut = false;
			gAccessResultCode = ServerResultCode.Uninitialized;
			ThreadManager.ThreadManagerObject.ReRequestAccess();
		}

		// マルチスレッド内で実行
		public static string GetResponseSimpleThread(string uri
														, string accessType
														, string additional = null)
		{
			OAuth.Manager manager = new OAuth.Manager();
			
			manager["consumer_key"] = "YOUR_CONSUMER_KEY";
			manager["consumer_secret"] = "YOUR_CONSUMER_SECRET";

			manager["signature_method"] = "HMAC-SHA1";
			
			// gParam and gCookie come from the most recent GetResponseSimple call.
			string result = manager.GenericRequest(uri, accessType, gParam, gCookie, additional);
			gLastError = manager.mLastError;
			return result;
		}

		////////////////////////////////////////////////////////////////////////////
		//
		// バイナリ取得
		//
		////////////////////////////////////////////////////////////////////////////
		
		// WWWを使わないほうのエラー後のリトライ用
		public static void RetryResponseWWW()
		{
			ThreadManager.ThreadManagerObject.ReRequestAccess();
		}

		/// <summary>
		/// Reads at most 200 * 1024 = 204800 bytes, so a longer body is truncated. Returns null on
		/// any exception, with gLastError holding the message plus the server's error body when one
		/// was returned.
		/// </summary>
		public static byte[] GetResponseWWWThread(string geturi)
		{
			HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(geturi);
			webrequest.Method = "GET";
			webrequest.Timeout = 32000;
			webrequest.KeepAlive = false;
			webrequest.Proxy = null;
			
			gLastError = string.Empty;
			
			try
			{
				using (HttpWebResponse response = (HttpWebResponse)webrequest.GetResponse())
				{
					using (BinaryReader reader = new BinaryReader(response.GetResponseStream()))
					{
						byte[] res_data = new byte[200 * 1024];
						
						res_data = reader.ReadBytes(200 * 1024);
						reader.Close();
						response.Close();
						
						return res_data;
					}
				}
			}
			catch (WebException e)
			{
				
				gLastError = e.Message;
				
				if (e.Response != null)
				{
					using (HttpWebResponse resp = (HttpWebResponse)e.Response)
					{
						using (StreamReader reader = new StreamReader(resp.GetResponseStream()))
						{
							string format = reader.ReadToEnd();
							
							gLastError = gLastError + "\n" + format;
						}
					}
				}
			}
			catch (Exception e2)
			{
				gLastError = e2.Message;
			}
			finally
			{	 
				// Abort runs in finally after success too, releasing the connection.
				webrequest.Abort();
			}
			
			return null;
		}
		
		public delegate void resultCallbackWWW(object res);
		public static object gBinaryData;
		private static resultCallbackWWW gResultCBWWW;
		
		/// <summary>
		/// Success depends only on whether gLastError is empty, so the worker method must reset it
		/// before requesting.
		/// </summary>
		public static void requestCallbackWWW2(ThreadManager.AccessJob job)
		{
			gAccessResultCode = ServerResultCode.Uninitialized;
			if (gLastError.Length != 0)
			{
				RequestErrorDialog(ServerResultCode.ConnectionError, gLastError);
				gAccessResultCode = ServerResultCode.UnknownError;
			}
			else
			{
				gAccessResultCode = ServerResultCode.Success;
			}
			
			gResultCBWWW(job.AccessResultObj);
		}
		
		// WWWを使わないほうのエラー後のリトライ用
		public static void RetryResponseWWW2()
		{
			ThreadManager.ThreadManagerObject.ReRequestAccess();
		}
		
		/// <summary>
		/// Makes up to four attempts. A WebException is retried unless it is the last attempt or
		/// the network is unreachable, in which case it is rethrown. Other exceptions record their
		/// message and retry. If all attempts end that way, the method returns an empty string with
		/// gLastError set.
		/// </summary>
		public static string GetResponseWWWThread2(string geturi)
		{
			InitiateSSLTrust();

			gLastError = string.Empty;

			int nRetryMax = 4; //リトライ4回。
	        for (int currentTry = 1; currentTry <= nRetryMax; currentTry++) 
	        {
				HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(geturi);
				webrequest.Method = "GET";
				webrequest.Timeout = 32000;
				webrequest.KeepAlive = false;
				webrequest.Proxy = null;

				try
				{	
					using (HttpWebResponse response = (HttpWebResponse)webrequest.GetResponse())
					{
						using (StreamReader reader = new StreamReader(response.GetResponseStream()))
						{
							string res_data = reader.ReadToEnd();
							reader.Close();
							return res_data;
						}
					}
				}
				catch(WebException)
				{
					if ( (currentTry >= nRetryMax) || (!BridaFenLogin.IsNetworkReachable()) )
					{
						throw;
					}
				}
				catch (Exception wex)
				{
					gLastError = wex.Message;
					continue;
				}
				finally
				{	 
					webrequest.Abort();
				}
			}
			
			return string.Empty;
		}
		/// <summary>
		/// Installs a process-wide certificate callback that accepts a certificate only when there
		/// are no SSL policy errors. Any exception from setting it is ignored.
		/// </summary>
		public static void InitiateSSLTrust() {
			try {
				System.Net.ServicePointManager.ServerCertificateValidationCallback = 
					new System.Net.Security.RemoteCertificateValidationCallback((sender, certificate, chain, errors) => errors == SslPolicyErrors.None);
			} catch (Exception) { 
			}   
		}     
	}
}
