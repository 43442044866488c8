/*
 * Holds settings for server requests. ServerRequestParams carries the URL, its path type, a
 * service id and timeouts, set through chained setters. Timeout defaults to 10, HeadTimeout to 5
 * and WaitStartDownload to -1. ServerRequestControl is a mutable object shared between the caller
 * and a running request. It carries progress, a cancel flag, optional POST fields and headers, the
 * saved last-modified time and the result status.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Google.Protobuf;
using UnityEngine;
using UnityEngine.Networking;
using VContainer;
using VContainer.Unity;
using Debug = UnityEngine.Debug;

namespace NorroVel.DataManager.Provider
{
	public class ServerRequestParams
	{
		public string Url { get; }
		public ServerPathType UrlType { get; }

		public string ServiceId { get; private set; }
		public int Timeout { get; private set; } = 10;
		public int HeadTimeout { get; private set; } = 5;
		public float WaitStartDownload { get; private set; } = -1;

		public ServerRequestParams(string url, ServerPathType urlType, string serviceId = "Default Service")
		{
			// The URL is stored as given when built through this constructor.
			Url = url;
			UrlType = urlType;
			ServiceId = serviceId;
		}

		/// <summary>
		/// Leaves Url null and UrlType at its default value; only ServiceId is set.
		/// </summary>
		public ServerRequestParams()
		{
			ServiceId = "Default Service";
		}

		public ServerRequestParams SetTimeout(int timeout)
		{
			Timeout = timeout;
			return this;
		}

		public ServerRequestParams SetHeadTimeout(int timeout)
		{
			HeadTimeout = timeout;
			return this;
		}

		public ServerRequestParams SetWaitStartDownload(float waitStartDownload)
		{
			WaitStartDownload = waitStartDownload;
			return this;
		}
	}

	public class ServerRequestControl
	{
		public float Progress;
		public bool ShouldCancel;
		public Dictionary<string, object> PostParams;
		public Dictionary<string, string> HeaderParams;

		private bool _isNeedCheckHeaders = false;
		public bool IsPostRequest => PostParams != null;
		public bool IsNeedHeaders => HeaderParams != null;

		private DateTime _lastModifiedSaved = DateTime.MinValue;

		public DateTime LastModifiedSaved
		{
			get { return _lastModifiedSaved; }
			// Any assignment, even DateTime.MinValue, turns IsNeedCheckHeaders on, and nothing
			// here turns it off again.
			set
			{
				_lastModifiedSaved = value;
				_isNeedCheckHeaders = true;
			}
		}

		public ResponseStatus ResultStatus { get; private set; }
		public bool IsNeedCheckHeaders => _isNeedCheckHeaders;

		public void SetResultStatus(ResponseStatus status)
		{
			ResultStatus = status;
		}

		/// <summary>
		/// Requires a non-null PostParams, so check IsPostRequest first. Null values become empty
		/// fields, and ints and strings use their own AddField overloads. Any other value uses its
		/// ToString text; for example, a bool true becomes "True".
		/// </summary>
		public WWWForm GetPostForm()
		{
			WWWForm form = new WWWForm();
			foreach (var pair in PostParams)
			{
				if (pair.Value == null)
				{
					form.AddField(pair.Key, string.Empty);
					continue;
				}

				switch (pair.Value)
				{
					case int intValue:
						form.AddField(pair.Key, intValue);
						break;
					case string stringValue:
						form.AddField(pair.Key, stringValue);
						break;
					default:
						form.AddField(pair.Key, pair.Value.ToString());
						break;
				}
			}

			return form;
		}

		/// <summary>
		/// Requires a non-null HeaderParams, so check IsNeedHeaders first.
		/// </summary>
		public void SetHeadersInRequest(UnityWebRequest unityWebRequest)
		{
			foreach (var pair in HeaderParams)
			{
				unityWebRequest.SetRequestHeader(pair.Key, pair.Value);
			}
		}
	}
}
