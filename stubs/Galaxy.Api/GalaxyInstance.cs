// Stand-in for the Galaxy.Api platform SDK (sign-in and stats service): in memory, in this process.
// Init refuses empty credentials; global listeners register when made; answers are queued and reach the
// listeners from ProcessData; a user is signed in when the auth answer arrives there. Stats and achievements stored with StoreStatsAndAchievements are what the
// next retrieval with the same client id gives back.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galaxy.Api
{
    public static class GalaxyInstance
    {
        static bool initialized;
        static IUser user;
        static IStats stats;
        internal static readonly List<IGalaxyListener> listeners = new List<IGalaxyListener>();
        static readonly Queue<Action> pending = new Queue<Action>();
        /// <summary>The service's side: what has been stored, by client id.</summary>
        static readonly Dictionary<string, Dictionary<string, object>> stored = new Dictionary<string, Dictionary<string, object>>();

        public static void Init(InitParams initParams)
        {
            if (string.IsNullOrEmpty(initParams.clientID) || string.IsNullOrEmpty(initParams.clientSecret))
                throw new ArgumentException("Galaxy: Init needs a client id and a client secret");
            initialized = true;
            user = new IUser();
            if (!stored.ContainsKey(initParams.clientID))
                stored[initParams.clientID] = new Dictionary<string, object>();
            stats = new IStats(stored[initParams.clientID]);
        }

        public static IUser User() { return Initialized(user); }
        public static IStats Stats() { return Initialized(stats); }

        static T Initialized<T>(T value)
        {
            if (!initialized) throw new InvalidOperationException("Galaxy: not initialized");
            return value;
        }

        public static void ProcessData()
        {
            while (pending.Count > 0) pending.Dequeue()();
        }

        public static void Shutdown(bool unloadModule)
        {
            initialized = false;
            listeners.Clear();
            pending.Clear();
        }

        /// <summary>Queues the answer: when ProcessData delivers it, first runs, then each listener of that kind.</summary>
        internal static void Answer<T>(Action<T> call, Action first = null) where T : IGalaxyListener
        {
            pending.Enqueue(() => { first?.Invoke(); foreach (var l in listeners.OfType<T>().ToList()) call(l); });
        }
    }

    public class InitParams
    {
        public readonly string clientID, clientSecret;
        public InitParams(string clientID, string clientSecret) { this.clientID = clientID; this.clientSecret = clientSecret; }
    }

    public class GalaxyID
    {
    }

    public class IUser
    {
        bool signedIn;
        public bool SignedIn() { return signedIn; }

        public void SignInGalaxy()
        {
            GalaxyInstance.Answer<IAuthListener>(l => l.OnAuthSuccess(), () => signedIn = true);
        }

        public void SignOut()
        {
            signedIn = false;
            GalaxyInstance.Answer<IAuthListener>(l => l.OnAuthLost());
        }
    }

    public class IStats
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly Dictionary<string, object> stored;
        readonly GalaxyID id = new GalaxyID();

        internal IStats(Dictionary<string, object> stored) { this.stored = stored; }

        /// <summary>Refused while no user is signed in.</summary>
        public void RequestUserStatsAndAchievements()
        {
            if (!GalaxyInstance.User().SignedIn())
            {
                GalaxyInstance.Answer<IUserStatsAndAchievementsRetrieveListener>(l => l.OnUserStatsAndAchievementsRetrieveFailure(id, IUserStatsAndAchievementsRetrieveListener.FailureReason.FAILURE_REASON_UNDEFINED));
                return;
            }
            GalaxyInstance.Answer<IUserStatsAndAchievementsRetrieveListener>(l =>
            {
                values.Clear();
                foreach (var pair in stored) values[pair.Key] = pair.Value;
                l.OnUserStatsAndAchievementsRetrieveSuccess(id);
            });
        }

        public int GetStatInt(string name) { return values.TryGetValue(name, out var v) ? (int)v : 0; }
        public float GetStatFloat(string name) { return values.TryGetValue(name, out var v) ? (float)v : 0f; }
        public void SetStatInt(string name, int value) { values[name] = value; }
        public void SetStatFloat(string name, float value) { values[name] = value; }
        public void SetAchievement(string name) { values["achievement:" + name] = true; }

        /// <summary>
        /// unlockTime is left as passed in this stub; the Galaxy SDK fills it with the unlock time.
        /// </summary>
        public void GetAchievement(string name, ref bool unlocked, ref uint unlockTime)
        {
            unlocked = values.ContainsKey("achievement:" + name);
        }

        /// <summary>
        /// Stores at once and sends no answer, while the Galaxy SDK stores asynchronously and
        /// reports through its store listener.
        /// </summary>
        public void StoreStatsAndAchievements()
        {
            foreach (var pair in values) stored[pair.Key] = pair.Value;
        }
    }

    public abstract class IGalaxyListener
    {
    }

    public abstract class IAuthListener : IGalaxyListener
    {
        public enum FailureReason { FAILURE_REASON_UNDEFINED, FAILURE_REASON_GALAXY_SERVICE_NOT_SIGNED_IN }
        public abstract void OnAuthSuccess();
        public abstract void OnAuthFailure(FailureReason failureReason);
        public abstract void OnAuthLost();
    }

    public abstract class GlobalAuthListener : IAuthListener
    {
        protected GlobalAuthListener() { GalaxyInstance.listeners.Add(this); }
    }

    public abstract class IUserStatsAndAchievementsRetrieveListener : IGalaxyListener
    {
        public enum FailureReason { FAILURE_REASON_UNDEFINED, FAILURE_REASON_CONNECTION_FAILURE }
        public abstract void OnUserStatsAndAchievementsRetrieveSuccess(GalaxyID userID);
        public abstract void OnUserStatsAndAchievementsRetrieveFailure(GalaxyID userID, FailureReason failureReason);
    }

    public abstract class GlobalUserStatsAndAchievementsRetrieveListener : IUserStatsAndAchievementsRetrieveListener
    {
        protected GlobalUserStatsAndAchievementsRetrieveListener() { GalaxyInstance.listeners.Add(this); }
    }
}
