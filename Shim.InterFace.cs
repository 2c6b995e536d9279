/*
 * Adds to Shim a single ToDyalog object shared by every instance, built from this assembly and
 * type, plus a private getter for each instance's id.
 */
using Bridge.Dyalog;
using System.Runtime.InteropServices.ComTypes;
using System.ServiceProcess;

namespace AplService
{
    public partial class Shim
    {
        static ToDyalog InterFace = new ToDyalog(System.Reflection.Assembly.GetExecutingAssembly(), "shim", "AplService.Shim", 0, typeof(Shim), null, null);
        int id;

        private int __nb4e08a37812e71d5a920cacb()
        {
            return id;
        }
    }
}
