/*
 * Lets script code call methods on a wrapped object by name, passing at most one string argument,
 * and optionally read back a string result. Both entry points find the method the same way: a
 * case-insensitive name match among the object's public methods. When no name matches, they do
 * nothing.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace GalvaTor
{
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [ComVisible(true)]
    public class ObjectForScriptingHelper
    {
        private object element;
        public ObjectForScriptingHelper(object element)
        {
            this.element = element;
        }

        public void InvokeFromJavascript(string method, string parameter)
        {
            // Takes the first public method whose name matches ignoring case, inherited ones
            // included. With overloads, the one chosen depends on the order GetMethods returns.
            var methodInfo = element.GetType().GetMethods().FirstOrDefault(x => string.Equals(method, x.Name, StringComparison.OrdinalIgnoreCase));
            if (methodInfo == null)
            {
                return;
            }

            if (parameter == null)
            {
                methodInfo.Invoke(element, new object[] { });
            }
            else
            {
                methodInfo.Invoke(element, new object[] { parameter });
            }
        }

        public string InvokeFromJavascriptWithReturn(string method, string parameter)
        {
            var methodInfo = element.GetType().GetMethods().FirstOrDefault(x => string.Equals(method, x.Name, StringComparison.OrdinalIgnoreCase));
            if (methodInfo == null)
            {
                return null;
            }

            if (parameter == null)
            {
                // A void method yields null, which the cast passes through. Any other non-string
                // result makes the cast throw.
                return (string)methodInfo.Invoke(element, new object[] { });
            }
            else
            {
                return (string)methodInfo.Invoke(element, new object[] { parameter });
            }
        }
    }
}
