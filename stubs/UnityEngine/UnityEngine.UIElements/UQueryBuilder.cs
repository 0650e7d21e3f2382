// Stand-in for Unity's UQueryBuilder<T> (UnityEngine.UIElements): the elements under a root that match a type, a name and classes.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public struct UQueryBuilder<T> where T : VisualElement
    {
        readonly VisualElement m_Root;
        readonly string m_Name;
        readonly string[] m_Classes;

        internal UQueryBuilder(VisualElement root, string name, string[] classes)
        {
            m_Root = root;
            m_Name = name;
            m_Classes = classes;
        }

        bool Matches(VisualElement e)
        {
            if (!(e is T)) return false;
            if (!string.IsNullOrEmpty(m_Name) && e.name != m_Name) return false;
            if (m_Classes != null)
                foreach (var c in m_Classes)
                    if (!string.IsNullOrEmpty(c) && !e.ClassListContains(c)) return false;
            return true;
        }

        IEnumerable<T> Matching()
        {
            if (m_Root == null) yield break;
            var stack = new Stack<VisualElement>();
            stack.Push(m_Root);
            while (stack.Count > 0)
            {
                var e = stack.Pop();
                if (Matches(e)) yield return (T)e;
                var h = e.hierarchy;
                for (int i = h.childCount - 1; i >= 0; i--) stack.Push(h[i]);
            }
        }

        public T First() { foreach (var e in Matching()) return e; return null; }

        public List<T> ToList() { return new List<T>(Matching()); }
    }
}
