// Stand-in for the Google Play Games platform and Unity's social interfaces: nobody is signed in.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}
}

namespace GooglePlayGames
{
	using UnityEngine.SocialPlatforms;

	public class PlayGamesPlatform
	{
		public static PlayGamesPlatform Instance = new PlayGamesPlatform();
		public ILocalUser localUser = new NoUser();

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			callback?.Invoke(false);
		}

		public void IncrementAchievement(string id, int steps, Action<bool> callback)
		{
			callback?.Invoke(false);
		}

		class NoUser : ILocalUser
		{
			public string userName { get { return ""; } }
			public bool authenticated { get { return false; } }
			public void Authenticate(Action<bool> callback) { callback?.Invoke(false); }
		}
	}
}
