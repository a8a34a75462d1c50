/*
 * Binary max-heap stored in an ArrayList. Push places the element at the end and swaps it upward,
 * and Pop moves the last element to the root and swaps it downward. As a result, Top is always the
 * largest element by CompareTo.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace System.Collections.Generic {
    class PriorityQueue<T> where T : IComparable<T> {
        ArrayList<T> buffer;

        public PriorityQueue() {
            buffer = new ArrayList<T>();
        }

        public PriorityQueue(int capacity) {
            buffer = new ArrayList<T>(capacity);
        }

        static void PushHeap(ArrayList<T> array, T elem) {
            int hole = array.Count;
            array.InsertLast(elem);
            while (hole != 0) {
                // The children of slot p are 2p+1 and 2p+2, so slot 4 has parent 1. The walk
                // continues to the root even after no swap is needed.
                int parent = (hole - 1) / 2;
                if (array[hole].CompareTo(array[parent]) > 0) {
                    T temp = array[hole];
                    array[hole] = array[parent];
                    array[parent] = temp;
                }
                hole = parent;
            }
        }

        public void Clear() {
            buffer.Clear();
        }

        public void Push(T elem) {
            PushHeap(buffer, elem);
        }

        /// <summary>
        /// Popping an empty queue throws on index -1; with one element, the root is simply removed.
        /// </summary>
        static void PopHeap(ArrayList<T> array) {
            int last = array.Count - 1;
            array[0] = array[last];
            array.EraseLast();
            int hole = 0, child;
            // last equals the new Count, so child < last keeps the walk inside the smaller heap.
            // child != last - 1 confirms that a right sibling exists before comparing with it.
            while ((child = 2 * hole + 1) < last) {
                if (child != last - 1) {
                    T TmpArray = array[child];
                    if (TmpArray.CompareTo(array[child + 1]) < 0) {
                        ++child;
                    }
                }
                if (array[hole].CompareTo(array[child]) < 0) {
                    T tmp = array[child];
                    array[child] = array[hole];
                    array[hole] = tmp;
                }
                hole = child;
            }
        }

        public void Pop() {
            PopHeap(buffer);
        }

        /// <summary>
        /// Precondition: Count &gt; 0; slot 0 is read directly.
        /// </summary>
        public T Top
        {
            get { return buffer[0]; }
        }

        public int Count
        {
            get { return buffer.Count; }
        }

    }
}
