using System;
using System.Collections.Concurrent;

namespace DalsaNia.CommonTypes
{
	/// <summary>
	/// Reuses objects between threads; an empty pool creates a new one with the factory.
	/// </summary>
	public class ObjectPool<T>
	{
		private readonly ConcurrentBag<T> _items = new ConcurrentBag<T>();
		private readonly Func<T> _factory;

		public ObjectPool(Func<T> factory)
		{
			_factory = factory;
		}

		public void InitializeWithCount(int count)
		{
			for(int i = 0; i < count; i++)
			{
				_items.Add(_factory());
			}
		}

		public T GetFromPool()
		{
			T item;
			return _items.TryTake(out item) ? item : _factory();
		}

		public void ReturnToPool(T item)
		{
			_items.Add(item);
		}
	}
}
