/*
 * A blocking queue whose producers never wait: Enqueue adds under the lock and pulses one waiter,
 * while Dequeue blocks until an item exists.
 */
using System.Collections.Generic;
using System.Threading;
namespace ConnectLayer {
	/// <summary>
	/// ロックつき
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class GuardedSuspention<T> {

		private Queue<T> queue = new Queue<T>();

		public void Enqueue(T t) {
			lock (queue) {
				queue.Enqueue(t);
				Monitor.Pulse(queue);
			}
		}
		public T Dequeue() {
			T ret;
			lock (queue) {
				// The loop re-checks Count after every wake, so a wake with nothing queued or an
				// interrupted Wait just waits again.
				while (queue.Count == 0) {
					try {
						Monitor.Wait(queue);
					}
					catch {
						//interrupted
					}
				}
				ret = queue.Dequeue();
			}
			return ret;
		}

		public int Count() {
			int ret = 0;
			lock (queue) {
				ret = queue.Count;
			}
			return ret;
		}
	}
}
