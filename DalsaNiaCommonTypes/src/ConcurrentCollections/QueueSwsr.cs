using System.Collections.Generic;

namespace DalsaNia.CommonTypes.ConcurrentCollections
{
	/// <summary>
	/// A queue for one writer thread and one reader thread; each call takes a short lock.
	/// </summary>
	public class QueueSwsr<T>
	{
		private readonly Queue<T> _queue;

		public QueueSwsr()
		{
			_queue = new Queue<T>();
		}

		public QueueSwsr(int capacity)
		{
			_queue = new Queue<T>(capacity);
		}

		public int Count
		{
			get
			{
				lock(_queue)
				{
					return _queue.Count;
				}
			}
		}

		public void Enqueue(T item)
		{
			lock(_queue)
			{
				_queue.Enqueue(item);
			}
		}

		public bool TryDequeue(out T item)
		{
			lock(_queue)
			{
				return _queue.TryDequeue(out item);
			}
		}
	}
}
