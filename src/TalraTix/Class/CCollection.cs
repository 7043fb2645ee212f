/*
 * Keeps Class objects in an ordered list that callers reach by position or by object. Add appends
 * and returns the new item's index, and every other member passes straight through to the inner
 * List, so that List's bounds checks and equality rules apply.
 */
using System.Collections.Generic;

namespace TalraTix.Class
{
    public class CCollection : ICollection
    {
        private List<Class> _list = new List<Class>();

        public int Count
        {
            get {
                return _list.Count;
            }
        }
        public Class this[int index]
        {
            set {
                _list[index] = value;
            }
            get {
                return _list[index];
            }
        }
        public int Add(Class obj)
        {
            _list.Add(obj);
            // Gives the index of the appended item: with two items already held, Add returns 2.
            return _list.Count - 1;
        }
        public bool Contains(Class obj)
        {
            return _list.Contains(obj);
        }
        public int IndexOf(Class obj)
        {
            return _list.IndexOf(obj);
        }
        public void Insert(int index, Class obj)
        {
            _list.Insert(index, obj);
        }
        public void Remove(Class obj)
        {
            _list.Remove(obj);
        }
        public void RemoveAt(int index)
        {
            _list.RemoveAt(index);
        }
    }
}
