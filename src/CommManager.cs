/*
 * Exchanges data with the game's servers through UnityWebRequest. It signs form values with an
 * HMAC, posts forms, fetches the config to learn the minimum app version, and sends purchase
 * receipts for validation. Each request runs as a coroutine on this component through Send, which
 * applies the timeout and hands the response code and text to the callback. The stored minimum
 * version stays 0 until a config fetch returns 200.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

public class CommManager : MonoBehaviour
{
	private long theMinimumRequiredVersion = 0;

	public long minimumRequiredVersion
	{
		get { return theMinimumRequiredVersion; }
	}

	// HMAC-SHA256 (hex) of the values joined with '|', keyed with the shared secret.
	public string SignData(params string[] values)
	{
		using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(Settings.DataSignSecret)))
		{
			byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(string.Join("|", values)));
			// BitConverter gives dash-separated byte pairs; dropping the dashes and lowercasing
			// yields 64 lowercase hex digits for the 32-byte hash.
			return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
		}
	}

	// The callback, if any, gets the response code and text (code 0: no answer).
	public void PostRequest(string host, string path, Dictionary<string, string> data, Action<long, string> callback, string signature)
	{
		// Copies the caller's dictionary so that adding the signature leaves it untouched.
		Dictionary<string, string> form = new Dictionary<string, string>(data);
		if (signature != null)
		{
			form["signature"] = signature;
		}
		StartCoroutine(Send(UnityWebRequest.Post(host + path, form), callback));
	}

	public void CheckMinimumRequiredVersion()
	{
		StartCoroutine(Send(UnityWebRequest.Get(Settings.GameHost + Settings.PathGetConfig), (code, text) => {
			if (code == 200)
			{
				theMinimumRequiredVersion = Util.VersionStringToLong(Util.StringToJSON(text)["minimumVersion"].Value);
			}
		}));
	}

	public void ValidateSubscriptionContent(JSONArray receipts, Action<int> callback)
	{
		Dictionary<string, string> data = new Dictionary<string, string> { { "receipts", Util.JSONToString(receipts) } };
		PostRequest(Settings.SubscriptionHost, Settings.PathValidateReceipt, data, (code, text) => {
			// A reply without a status field reports -1 to the callback.
			JSONNode status = Util.StringToJSON(text)["status"];
			callback(status.IsNull ? -1 : status.AsInt);
		}, null);
	}

	private IEnumerator Send(UnityWebRequest request, Action<long, string> callback)
	{
		request.timeout = Settings.RequestTimeoutInSeconds;
		yield return request.SendWebRequest();

		if (request.isNetworkError)
		{
			Debug.Log("[CommManager] " + request.url + ": " + request.error);
		}
		if (callback != null)
		{
			// HTTP error codes still reach the callback with their body; only a network error
			// sends null text.
			callback(request.responseCode, request.isNetworkError ? null : request.downloadHandler.text);
		}
	}
}
