/*
 * Turns a "Class.Method" string into a callable target. It splits the string at its last dot,
 * finds a public method on the class whose UIMethodAttribute name matches the second part, and
 * fetches the instance registered under the class name. GetTargetAndMethodByGivenString chains
 * these steps in that order, and on failure it returns false with both out values null, except as
 * noted below.
 */
using System;
using System.Reflection;
using GalriVo.Utility.Tools;


namespace GalriVo.UIFramework
{
    public class UIClassMethodStringExtractor
    {
        public UIClassMethodStringExtractor()
        {
        }
        /// <summary>
        /// The split uses the last dot so a namespace stays in the class name: "A.B.Run" gives
        /// class "A.B" and method "Run". A trailing dot gives an empty method name but still
        /// returns true.
        /// </summary>
        public static bool ExtractClassAndMethod(string classMethod, out string className, out string methodName)
        {
            if (classMethod.Length > 0 && classMethod.Contains("."))
            {
                int index = 0;
                if ((index = classMethod.LastIndexOf('.')) != -1)
                {
                    className = classMethod.Substring(0, index);
                    methodName = classMethod.Substring(index + 1, classMethod.Length - (index + 1));
                    return true;
                }
            }
            className = null;
            methodName = null;
            return false;
        }

        public static MethodInfo GetEventHandlerDelegatorByName(string className, string methodName)
        {
            if (className != null && methodName != null)
            {
                // The class part must be a name Type.GetType can resolve, namespace included;
                // GetMethods only returns public methods.
                MethodInfo[] methods = Type.GetType(className).GetMethods();
                foreach (MethodInfo method in methods)
                {
                    object[] attributes = method.GetCustomAttributes(true);
                    foreach (object attr in attributes)
                    {
                        // The XML method part is matched against the attribute's Name, not the C#
                        // method name, and the first public method with a match wins.
                        if (attr.GetType() == typeof(UIMethodAttribute) && ((UIMethodAttribute)attr).Name == methodName)
                        {
                            return method;
                        }
                    }
                }
            }
            return null;
        }
        
        public static bool GetTargetAndMethodByGivenString(string classMethod, out object target, out MethodInfo method)
        {
            string className;
            string methodName;
            if (ExtractClassAndMethod(classMethod, out className, out methodName))
            {
                method = GetEventHandlerDelegatorByName(className, methodName);
                if (method != null)
                {
                    // The instance lookup uses the whole class part as its key, so the instance
                    // must be registered under that same string.
                    target = UIEventBinder.GetRegisteredInstanceByName(className);
                    // When the method is found but no instance is registered, the result is false,
                    // yet method is still left set.
                    return (null != target);
                }
            }
            target = null;
            method = null;
            return false;
        }
    }

}
