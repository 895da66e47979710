// Stand-in for the engine's ScriptableObject: plain data object created with CreateInstance.
using System;

namespace UnityEngine
{
    public partial class ScriptableObject : Object
    {
        public ScriptableObject()
        {
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type))
            {
                return null;
            }
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            EngineLoop.AwakeScriptableObject(so);
            return so;
        }
    }
}
