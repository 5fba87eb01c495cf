// Stands in for the native host application: the instrument resource manager's remote API (VISA resource updates), without device I/O.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BeltaraVRAPI
{
    /// <summary>
    /// Starts resource-manager updates of a bus and reports whether one runs. The stand-in has no
    /// instruments to scan, so an update records its bus and ends.
    /// </summary>
    internal class CRemoteAPI
    {
        static readonly object s_lock = new object();
        static readonly Dictionary<string, string> s_preferences = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        static readonly List<string> s_updatedBuses = new List<string>();
        static Task s_update;

        /// <summary>Sets a preference the next updates use (shared, as the resource manager's settings are).</summary>
        public void BeltaraVSetPreferences(string name, string value)
        {
            lock (s_lock)
                s_preferences[name] = value;
        }

        /// <summary>Starts an update of the bus's resources unless one is already running.</summary>
        public void BeltaraVStartRmUpdate(string bus)
        {
            lock (s_lock)
            {
                if (s_update != null && !s_update.IsCompleted)
                    return;
                s_update = Task.Run(() =>
                {
                    lock (s_lock)
                        s_updatedBuses.Add(bus);
                });
            }
        }

        public bool BeltaraVIsRMUPdateActive()
        {
            lock (s_lock)
                return s_update != null && !s_update.IsCompleted;
        }

        internal static string GetPreference(string name)
        {
            lock (s_lock)
                return s_preferences.TryGetValue(name, out string value) ? value : null;
        }

        /// <summary>The buses updated so far, in order.</summary>
        internal static string[] UpdatedBuses
        {
            get
            {
                lock (s_lock)
                    return s_updatedBuses.ToArray();
            }
        }
    }
}
