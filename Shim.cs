/*
 * Forwards service lifecycle events (start, stop, pause, continue, shutdown, power, session change
 * and custom commands) and workspace loading to one shared ToDyalog bridge, naming each target by
 * string. Each public method passes the instance's state value and at most one argument, and all
 * but LoadWorkspace cast the returned object to string.
 */
using Bridge.Dyalog;
using System.Reflection;

namespace AplService
{
    public partial class Shim
    {
        /// <summary>
        /// Shared by every Shim instance and created once for the type from the executing assembly,
        /// so all calls go through the same bridge.
        /// </summary>
        static ToDyalog ToDyalog = new ToDyalog(Assembly.GetExecutingAssembly(), "devshim", "AplService.Shim", 1, typeof(Shim), null, null);
        private int state;
        static Shim()
        {
            Dispose();
        }
        private int ToDyalogState
        {
            get
            {
                return state;
            }
        }
        private void Init()
        {
        }
        private static void Dispose()
        {
        }

        public void LoadWorkspace(string wsName)
        {
            // Passes null as the expected result type and discards whatever Call returns.
            ToDyalog.Call("LoadWorkspace", null, state, wsName, null);
        }

        public string OnContinue()
        {
            return (string)ToDyalog.Call("OnContinue", null, state, null, typeof(string));
        }

        public string OnCustomCommand(int value)
        {
            return (string)ToDyalog.Call("OnCustomCommand", null, state, value, typeof(string));
        }

        public string OnPause()
        {
            return (string)ToDyalog.Call("OnPause", null, state, null, typeof(string));
        }

        public string OnPowerEvent()
        {
            return (string)ToDyalog.Call("OnPowerEvent", null, state, null, typeof(string));
        }

        public string OnSessionChange()
        {
            return (string)ToDyalog.Call("OnSessionChange", null, state, null, typeof(string));
        }

        public string OnShutdown()
        {
            return (string)ToDyalog.Call("OnShutdown", null, state, null, typeof(string));
        }

        public string OnStart(string[] args)
        {
            // The whole args array is passed as the single argument.
            return (string)ToDyalog.Call("OnStart", null, state, args, typeof(string));
        }

        public string OnStop()
        {
            return (string)ToDyalog.Call("OnStop", null, state, null, typeof(string));
        }
    }
}
