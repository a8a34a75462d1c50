/*
 * Growable array that starts at 256 slots unless given a capacity, and doubles its storage when
 * full; Count, not the array length, limits enumeration.
 */
using System.Collections;
using System.Collections.Generic;

//シリアライズ対応用の疑似ArrayList

namespace System.Collections.Generic {
    public class ArrayList<T> : IEnumerable<T> {
        private T[] data;
        private int count;

        public ArrayList() : this(256) { }
        public ArrayList(int capacity) {
            this.data = new T[capacity];
            this.count = 0;
        }

        public int Count {
            get { return count; }
        }

        public T this[int i] {
            get { return data[i]; }
            set { data[i] = value; }
        }

        private void Extend() {
            T[] temp = new T[data.Length * 2];
            for (int i = 0; i < data.Length; ++i) {
                temp[i] = data[i];
            }
            data = temp;
        }

        /// <summary>
        /// Shifts the elements from i onward up by one slot; inserting at i equal to Count appends.
        /// </summary>
        public void Insert(int i, T elem) {
            if (count >= data.Length) Extend();
            for (int j = count; j > i; --j) {
                data[j] = data[j - 1];
            }
            data[i] = elem;
            ++count;
        }

        public void InsertLast(T elem) {
            if (count >= data.Length) Extend();
            data[count] = elem;
            ++count;
        }


        public void Erase(int i) {
            for (int j = i; j < count - 1; ++j) {
                data[j] = data[j + 1];
            }
            --count;
        }

        /// <summary>
        /// EraseLast and Clear only lower count, so old values stay in the array, and the indexer,
        /// which does not check count, can still read them.
        /// </summary>
        public void EraseLast() {
            --count;
        }

        public void Clear() {
            count = 0;
        }

        public IEnumerator<T> GetEnumerator() {
            for (int i = 0; i < count; i++) {
                yield return data[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }
}
