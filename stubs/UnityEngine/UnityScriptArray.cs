// Stand-in for Unity's engine (UnityEngine), not Unity: UnityScript's dynamic Array
// (UnityScript.Lang.Array), the list the scripts converted from UnityScript still use.
using System.Collections;
using System.Collections.Generic;

namespace UnityScript.Lang
{
    public class Array : IEnumerable
    {
        readonly List<object> items = new List<object>();
        public Array() { }
        public int length { get { return items.Count; } set { while (items.Count > value) items.RemoveAt(items.Count - 1); while (items.Count < value) items.Add(null); } }
        public object this[int index] { get { return items[index]; } set { items[index] = value; } }
        public int Push(object value) { items.Add(value); return items.Count; }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }
}
