using Bridge.Dyalog;
using System.Runtime.InteropServices.ComTypes;
using System.ServiceProcess;

namespace AplService
{
    public class Shim
    {
        /// <summary>
        /// A single static bridge serves every Shim instance, so calls are told apart only by the
        /// id passed with each one.
        /// </summary>
        static ToDyalog InterFace = new ToDyalog(System.Reflection.Assembly.GetExecutingAssembly(), "shim", "AplService.Shim", 0, typeof(Shim), null, null);
        int id;

        private int __nb4e08a37812e71d5a920cacb()
        {
            return id;
        }

        public void LoadWorkspace(string wsName)
        {
            // A null result type means no reply is expected from loading.
            InterFace.Call("LoadWorkspace", null, id, wsName, null);
        }

        public string OnContinue()
        {
            // The cast expects the interpreter to return a string or null; any other reply type
            // throws InvalidCastException.
            return (string)InterFace.Call("OnContinue", null, id, null, typeof(string));
        }

        public string OnCustomCommand(int value)
        {
            return (string)InterFace.Call("OnCustomCommand", null, id, value, typeof(string));
        }

        public string OnPause()
        {
            return (string)InterFace.Call("OnPause", null, id, null, typeof(string));
        }

        public string OnPowerEvent()
        {
            return (string)InterFace.Call("OnPowerEvent", null, id, null, typeof(string));
        }

        public string OnSessionChange()
        {
            return (string)InterFace.Call("OnSessionChange", null, id, null, typeof(string));
        }

        public string OnShutdown()
        {
            return (string)InterFace.Call("OnShutdown", null, id, null, typeof(string));
        }

        public string OnStart(string[] args)
        {
            // The whole args array goes across as one argument.
            return (string)InterFace.Call("OnStart", null, id, args, typeof(string));
        }

        public string OnStop()
        {
            return (string)InterFace.Call("OnStop", null, id, null, typeof(string));
        }
    }
}
