// スタブ：デバイススタブ共通のハンドル表（実ライブラリの代わりの一部）
using System.Collections.Generic;

namespace Devices
{
    /// <summary>
    /// ハンドル表 ハンドルは1から払い出す
    /// </summary>
    class Handles<T> where T : class
    {
        readonly Dictionary<int, T> items = new Dictionary<int, T>();
        int lastHandle = 0;

        public int Add(T item)
        {
            lock (items)
            {
                items[++lastHandle] = item;
                return lastHandle;
            }
        }

        public bool Remove(int handle)
        {
            lock (items)
            {
                return items.Remove(handle);
            }
        }

        public T Find(int handle)
        {
            lock (items)
            {
                T item;
                items.TryGetValue(handle, out item);
                return item;
            }
        }
    }
}
