/*
 * A lock-guarded double-ended list that can serve as a queue or a stack across threads. Each
 * member locks the inner list, so each call is atomic by itself, but a Count check followed by a
 * separate Dequeue is not. The Try methods check and remove under one lock instead. Plain removals
 * throw on an empty list, while Try methods return default(T).
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ConnectLayer
{
    public class ThreadSafeQueue<T>
    {
        public ThreadSafeQueue()
        {
            queue = new LinkedList<T>();
        }

        public void Enqueue(T item)
        {
            // The inner list doubles as the lock object, so all members serialize on it.
            lock (queue)
            {
                queue.AddLast(item);
            }
        }

        public void PushBack(T item)
        {
            lock (queue)
            {
                queue.AddLast(item);
            }
        }

        public void PushFront(T item)
        {
            lock (queue)
            {
                queue.AddFirst(item);
            }
        }

        public T Dequeue()
        {
            T first = default(T);
            lock (queue)
            {
                // LINQ First throws InvalidOperationException on an empty list before RemoveFirst
                // runs, so nothing is removed.
                first = queue.First();
                queue.RemoveFirst();
            }

            return first;
        }

        public T PopBack()
        {
            T last = default(T);
            lock (queue)
            {
                // This mirrors Dequeue at the tail and also throws when the list is empty.
                last = queue.Last();
                queue.RemoveLast();
            }

            return last;
        }

        public T PopFront()
        {
            T first = default(T);
            lock (queue)
            {
                first = queue.First();
                queue.RemoveFirst();
            }

            return first;
        }

        public T TryDequeue()
        {
            lock (queue)
                if (queue.Count > 0)
                    return Dequeue();
            // This is reached only when the list is empty, so a stored default value looks the
            // same to the caller as an empty queue.
            return default(T);
        }

        public T TryPopBack()
        {
            lock (queue)
                if (queue.Count > 0)
                {
                    T h = queue.Last();
                    queue.RemoveLast();
                    return h;
                }

            return default(T);
        }

        public T TryPopFront()
        {
            lock (queue)
                if (queue.Count > 0)
                {
                    T h = queue.First();
                    queue.RemoveFirst();
                    return h;
                }

            return default(T);
        }

        public void Clear()
        {
            lock (queue)
            {
                queue.Clear();
            }
        }

        public bool Contains(T item)
        {
            bool isExist = false;
            lock (queue)
            {
                isExist = queue.Contains(item);
            }

            return isExist;
        }

        public T First()
        {
            T first = default(T);
            lock (queue)
            {
                // This reads the head without removing it and throws when the list is empty.
                first = queue.First();
            }

            return first;
        }

        public int Count
        {
            get
            {
                int cnt = 0;
                lock (queue)
                {
                    // The value may be stale as soon as the lock is released.
                    cnt = queue.Count;
                }

                return cnt;
            }
        }

        private LinkedList<T> queue;
    }
}
