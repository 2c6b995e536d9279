// A stand-in for the bridge into the APL interpreter, which these machines lack and no registry
// serves. It holds only what Shim calls: it remembers the workspace loaded for each id, and
// answers every other call that asks for a result with one line built from the call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Bridge.Dyalog
{
    public class ToDyalog
    {
        Dictionary<int, string> workspaces = new Dictionary<int, string>();

        public ToDyalog(Assembly assembly, string name, string typeName, int instance, Type type, object first, object second)
        {
        }

        public object Call(string function, object target, int id, object argument, Type resultType)
        {
            if (function == "LoadWorkspace")
            {
                workspaces[id] = (string)argument;
                return null;
            }
            if (resultType == null)
                return null;

            List<string> parts = new List<string> { function };
            string workspace;
            if (workspaces.TryGetValue(id, out workspace))
                parts.Add(workspace);
            if (argument is IEnumerable && !(argument is string))
            {
                foreach (object item in (IEnumerable)argument)
                    parts.Add(Convert.ToString(item));
            }
            else if (argument != null)
                parts.Add(Convert.ToString(argument));
            return string.Join(" ", parts);
        }
    }
}
