// Stand-in for UnityEngine: plain objects with a name, live from creation until Destroy.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private static readonly List<Object> Live = new List<Object>();

        public Object()
        {
            Live.Add(this);
        }

        public string name { get; set; }

        public static Object[] FindObjectsOfType(Type type)
        {
            return Live.Where(type.IsInstanceOfType).ToArray();
        }

        public static void Destroy(Object obj)
        {
            Live.Remove(obj);
        }
    }

    public class MonoBehaviour : Object
    {
    }
}
