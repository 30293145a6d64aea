/*
 * Starts the Galaxy SDK when the singleton is created, pumps it every frame and shuts it down on
 * destroy, each only if initialization succeeded. Sign-in is requested at startup. On auth success
 * a stats listener is added and user stats and achievements are requested; the result either
 * notifies AchievementManager or disables it. Listener objects are kept in listeners.
 */
using UnityEngine;
using Galaxy.Api;
using System.Collections.Generic;

public class GalaxyManager : ComponentSingleton<GalaxyManager>
{
	/// <summary>
	/// Credentials passed to GalaxyInstance.Init in OnCreate.
	/// </summary>
	public string clientID = "YOUR_GALAXY_CLIENT_ID";
	public string clientSecret = "YOUR_GALAXY_CLIENT_SECRET";

	private bool initialized = false;

	public static bool IsUserSignedIn
	{
		get
		{
			// initialized is checked first so User is not fetched from an SDK that failed to
			// start.
			return Instance.initialized && Instance.User.SignedIn();
		}
	}

	private readonly List<IGalaxyListener> listeners = new List<IGalaxyListener>();

	private IUser user = null;
	public IUser User
	{
		get
		{
			if (user == null)
				user = GalaxyInstance.User();

			return user;
		}
	}
	private IStats stats = null;
	public IStats Stats
	{
		get
		{
			if (stats == null)
				stats = GalaxyInstance.Stats();

			return stats;
		}
	}

	protected override void OnCreate()
	{
		DontDestroyOnLoad();

		try
		{
			// If Init throws, initialized stays false and Update and OnDestroy do nothing.
			GalaxyInstance.Init(new InitParams(clientID, clientSecret));
			listeners.Add(new AuthListener());

			initialized = true;
			User.SignInGalaxy();
		}
		catch (System.Exception e)
		{
			Debug.LogException(e);
		}
	}

	public string GetBuildIdentifier()
	{
		return Application.version;
	}

	// Update is called once per frame
	void Update()
	{
		// ProcessData is what delivers the listener callbacks.
		if (initialized)
			GalaxyInstance.ProcessData();
	}

	public void OnDestroy()
	{
		if (initialized)
			GalaxyInstance.Shutdown(true);
	}

	private class StatsRetriever : GlobalUserStatsAndAchievementsRetrieveListener
	{
		public override void OnUserStatsAndAchievementsRetrieveFailure(GalaxyID userID, IUserStatsAndAchievementsRetrieveListener.FailureReason failureReason)
		{
			Debug.LogError("Galaxy - Stats Retrieve Failure: " + failureReason + " - Disable Galaxy");
			AchievementManager.Instance.enabled = false;
		}

		public override void OnUserStatsAndAchievementsRetrieveSuccess(GalaxyID userID)
		{
			AchievementManager.Instance.OnUserStatsReceived();
		}
	}

	private class AuthListener : GlobalAuthListener
	{
		public override void OnAuthSuccess()
		{
			Debug.Log("Galaxy - Auth Success");
			GalaxyManager.Instance.listeners.Add(new StatsRetriever());
			GalaxyManager.Instance.Stats.RequestUserStatsAndAchievements();
		}

		public override void OnAuthFailure(IAuthListener.FailureReason failureReason)
		{
			Debug.LogError("Galaxy - Auth Failure: " + failureReason);
		}

		public override void OnAuthLost()
		{
			Debug.LogWarning("Galaxy: Auth lost");
			GalaxyManager.Instance.listeners.Clear();
		}
	}
}
