/*
 * Writes log entries to Parse as "Logs" objects carrying the current username, a category and the
 * content, through a static Log that any script can call. Log returns early until Awake sets
 * instance, while the object is inactive, or when no Parse user exists. Saving is asynchronous,
 * and its failures are ignored.
 */
using UnityEngine;
using System.Collections;
using Parse;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class Stats : MonoBehaviour
{
    public static Stats instance;

    private void Awake()
    {
        instance = this;
    }

    public static void Log(string content, string category = "default")
    {
		if(instance == null || instance.gameObject.activeSelf == false || ParseUser.CurrentUser == null) {
			return;
		}
		ParseObject logEvent = new ParseObject("Logs");
        logEvent["username"] = ParseUser.CurrentUser.Username;
        logEvent["category"] = category;
        logEvent["content"] = content;

		try
		{
			// The save is not awaited. A faulted task only has its first inner exception read and
			// dropped, and a synchronous InvalidOperationException is swallowed.
			logEvent.SaveAsync().ContinueWith(t =>
			{
				if (t.IsFaulted)
				{
					using (IEnumerator<System.Exception> enumerator = t.Exception.InnerExceptions.GetEnumerator())
					{
						if (enumerator.MoveNext())
						{
						}
					}
				}
			});
		}
		catch (InvalidOperationException)
		{
			// Nothing to do.
		}
    }
}
