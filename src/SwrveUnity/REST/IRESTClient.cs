/*
 * REST client whose GET and POST calls return IEnumerators, so they can run as coroutines, and
 * pass each RESTResponse to a listener callback.
 */
using System;
using System.Collections;
using SwrveUnity.Helpers;
using System.Collections.Generic;


namespace SwrveUnity.REST {
	public interface IRESTClient {
		IEnumerator Get (string url, Action<RESTResponse> listener);

		IEnumerator Post (string url, byte[] encodedData, Dictionary<string, string> headers, Action<RESTResponse> listener);
	}
}
