using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Runs network jobs one after another on a worker thread and hands each finished job to its
/// callback on the main thread, from Update on a later frame.
/// </summary>
public class ThreadManager : MonoBehaviour
{
	/// <summary>
	/// One job: what to run, and what it returned (AccessResult for text, AccessResultObj for the
	/// bytes of a "WWW" download).
	/// </summary>
	public class AccessJob
	{
		public Action<AccessJob> mCallback;
		public string mUri;
		public string mAccessType;
		public string mAdditional;
		public int mFrame;
		public string AccessResult = string.Empty;
		public byte[] AccessResultObj;
	}

	private static ThreadManager _threadObject = null;

	private Task mWorker = Task.CompletedTask;

	private AccessJob mLastJob = null;

	private List<AccessJob> mFinishedJobs = new List<AccessJob>();

	public static ThreadManager ThreadManagerObject
	{
		get
		{
			if (_threadObject == null)
			{
				GameObject threadObject = new GameObject("ThreadManagerObject");
				_threadObject = threadObject.AddComponent<ThreadManager>();
				DontDestroyOnLoad(_threadObject);
			}

			return _threadObject;
		}
	}

	/// <summary>
	/// accessType "TEMPTOKEN" and "TOKEN" run the login steps, "WWW" downloads bytes, "WWW2" a
	/// master data file; any other value is the HTTP method of a signed API call with additional
	/// as its body.
	/// </summary>
	public void RequestAccess(Action<AccessJob> callback, string uri, string accessType, string additional = null)
	{
		mLastJob = new AccessJob();
		mLastJob.mCallback = callback;
		mLastJob.mUri = uri;
		mLastJob.mAccessType = accessType;
		mLastJob.mAdditional = additional;
		Queue(mLastJob);
	}

	public void ReRequestAccess()
	{
		mLastJob.AccessResult = string.Empty;
		mLastJob.AccessResultObj = null;
		Queue(mLastJob);
	}

	private void Queue(AccessJob job)
	{
		job.mFrame = Time.frameCount;
		mWorker = mWorker.ContinueWith(previous => Run(job));
	}

	/// <summary>
	/// Worker thread side. An exception leaves the result empty, which the callbacks read as a
	/// failure.
	/// </summary>
	private void Run(AccessJob job)
	{
		try
		{
			switch (job.mAccessType)
			{
			case "TEMPTOKEN":
				job.AccessResult = BridaFenLogin.requestTempCredentialThread();
				break;
			case "TOKEN":
				job.AccessResult = BridaFenLogin.RequestTakenCredentialThread();
				break;
			case "WWW":
				job.AccessResultObj = CyreRia.BridaFenWebApi.GetResponseWWWThread(job.mUri);
				break;
			case "WWW2":
				job.AccessResult = CyreRia.BridaFenWebApi.GetResponseWWWThread2(job.mUri);
				break;
			default:
				job.AccessResult = CyreRia.BridaFenWebApi.GetResponseSimpleThread(job.mUri, job.mAccessType, job.mAdditional);
				break;
			}
		}
		catch (Exception)
		{
		}

		if (job.AccessResult == null)
		{
			job.AccessResult = string.Empty;
		}
		lock (mFinishedJobs)
		{
			mFinishedJobs.Add(job);
		}
	}

	void Update()
	{
		List<AccessJob> ready;
		lock (mFinishedJobs)
		{
			ready = mFinishedJobs.FindAll(job => job.mFrame < Time.frameCount);
			mFinishedJobs.RemoveAll(job => job.mFrame < Time.frameCount);
		}

		foreach (AccessJob job in ready)
		{
			job.mCallback(job);
		}
	}
}
