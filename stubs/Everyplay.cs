// Stand-in for the Everyplay video recorder: supported and ready to record; sharing uploads at once.
using System;
using System.Collections.Generic;

public static class Everyplay
{
	public static Dictionary<string, object> metadata = new Dictionary<string, object>();
	static Action<bool> readyForRecording;
	static bool initialized, recording;
	static int lastVideoId;

	// A handler added after Initialize is told at once that recording is ready.
	public static event Action<bool> ReadyForRecording
	{
		add { readyForRecording += value; if (initialized) value(true); }
		remove { readyForRecording -= value; }
	}
	public static event Action<int> UploadDidStart;
	public static event Action<int> UploadDidComplete;
	public static event Action RecordingStarted;

	public static void Reset()
	{
		readyForRecording = null;
		UploadDidStart = null;
		UploadDidComplete = null;
		RecordingStarted = null;
		initialized = recording = false;
		lastVideoId = 0;
		metadata.Clear();
	}

	public static void Initialize()
	{
		ServiceLog.Record("everyplay: initialize");
		initialized = true;
		readyForRecording?.Invoke(true);
	}

	public static bool IsSupported()
	{
		return true;
	}

	public static bool IsRecording()
	{
		return recording;
	}

	public static void StartRecording()
	{
		ServiceLog.Record("everyplay: start recording");
		recording = true;
		RecordingStarted?.Invoke();
	}

	public static void StopRecording()
	{
		ServiceLog.Record("everyplay: stop recording");
		recording = false;
	}

	public static void SetMetadata(string key, object value)
	{
		ServiceLog.Record("everyplay: metadata " + key + " = " + value);
		metadata[key] = value;
	}

	public static void ShowSharingModal()
	{
		int id = ++lastVideoId;
		ServiceLog.Record("everyplay: share video " + id);
		UploadDidStart?.Invoke(id);
		UploadDidComplete?.Invoke(id);
	}
}
