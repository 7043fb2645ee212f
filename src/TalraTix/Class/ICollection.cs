/*
 * Indexed, list-style collection of Class objects with positional insert and removal.
 */
using System.Collections.Generic;

namespace TalraTix.Class
{
    public interface ICollection
    {
        int Count { get; }
        Class this[int index] { get; set; }
        int Add(Class obj);
        bool Contains(Class obj);
        int IndexOf(Class obj);
        void Insert(int index, Class obj);
        void Remove(Class obj);
        void RemoveAt(int index);
    }
}
