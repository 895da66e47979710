// Stand-in for the engine's Resources: built-in assets are made on request; FindObjectsOfTypeAll looks
// through every live Object, inactive ones included.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Resources
    {
        private static readonly Dictionary<string, Object> s_builtin = new Dictionary<string, Object>();

        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            return (T)GetBuiltinResource(typeof(T), path);
        }

        public static Object GetBuiltinResource(Type type, string path)
        {
            string key = type.FullName + "|" + path;
            Object o;
            if (s_builtin.TryGetValue(key, out o) && o)
            {
                return o;
            }
            o = (Object)Activator.CreateInstance(type, true);
            string n = path ?? string.Empty;
            int dot = n.LastIndexOf('.');
            o.name = dot > 0 ? n.Substring(0, dot) : n;
            s_builtin[key] = o;
            return o;
        }
    }
}
