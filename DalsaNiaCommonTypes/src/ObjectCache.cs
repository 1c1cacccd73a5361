/*
 * Caches objects by long or string key, kept apart per requested value type and held either
 * strongly or weakly. GetOrAdd finds or creates a per-key CacheItem under one shared lock, then
 * calls the add method under that item's own monitor, so callers for other keys are not blocked. A
 * weakly held object is reached through a wrapper that a ConditionalWeakTable keeps alive only
 * while the object lives; after the object is collected, the wrapper's finalizer queues a
 * CleanupItem, and later calls remove queued entries in bulk.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using DalsaNia.CommonTypes.CpdrDependencies;

namespace DalsaNia.CommonTypes
{
	public class ObjectCache
	{
		public T Get<T>(long key)
		{
			return _cacheLong.Get<T>(key);
		}

		public T GetOrAdd<T>(long key, Func<long, T> addMethod)
		{
			return GetOrAdd(key, true, addMethod);
		}

		public T GetOrAdd<T>(long key, bool isWeak, Func<long, T> addMethod)
		{
			return _cacheLong.GetOrAdd(key, isWeak, addMethod);
		}

		public T Get<T>(string key)
		{
			return _cacheString.Get<T>(key);
		}

		public T GetOrAdd<T>(string key, Func<string, T> addMethod)
		{
			return GetOrAdd(key, true, addMethod);
		}

		public T GetOrAdd<T>(string key, bool isWeak, Func<string, T> addMethod)
		{
			return _cacheString.GetOrAdd(key, isWeak, addMethod);
		}
		
		private class ObjectCacheInner<TKey>
		{
			private object _lock = new object();
			private Dictionary<Type, Dictionary<TKey, CacheItem>> _cache = new Dictionary<Type, Dictionary<TKey, CacheItem>>();

			public Queue<CleanupItem<TKey>> _toCleanup = new Queue<CleanupItem<TKey>>();
			/// <summary>
			/// Keeps each weak item's wrapper alive for as long as its cached object lives.
			/// </summary>
			private ConditionalWeakTable<object, WeakReferenceWrapper<TKey>> _wrappers = new ConditionalWeakTable<object, WeakReferenceWrapper<TKey>>();

			public TValue Get<TValue>(TKey key)
			{
				Cleanup();

				Dictionary<TKey, CacheItem> cachedObjectDictionary;
				CacheItem cacheItem;

				lock(_lock)
				{
					if(!_cache.TryGetValue(typeof(TValue), out cachedObjectDictionary))
					{
						return default(TValue);
					}

					if(!cachedObjectDictionary.TryGetValue(key, out cacheItem))
					{
						return default(TValue);
					}
				}

				object result;
				// Locking the item waits out any GetOrAdd still running the add method for it, so
				// a reader never sees a half-filled item.
				lock(cacheItem)
				{
					result = GetObjectFromChacheItem(cacheItem);
				}

				if(result == null)
				{
					return default(TValue);
				}
					
				return (TValue)result;
			}

			public TValue GetOrAdd<TValue>(TKey key, bool isWeak, Func<TKey, TValue> addMethod)
			{
				Cleanup();

				Dictionary<TKey, CacheItem> cachedObjectDictionary;
				CacheItem cacheItem;
				bool cacheItemCreated = false;
				bool shouldAddItem = false;
				object cachedObject = null;

				lock(_lock)
				{	
					if(!_cache.TryGetValue(typeof(TValue), out cachedObjectDictionary))
					{
						cachedObjectDictionary = new Dictionary<TKey, CacheItem>();
						_cache.Add(typeof(TValue), cachedObjectDictionary);
					}

					if(!cachedObjectDictionary.TryGetValue(key, out cacheItem))
					{
						cacheItem = new CacheItem();
						cacheItemCreated = true;
						cachedObjectDictionary[key] = cacheItem;
						// The new item is locked before _lock is released, so any other thread
						// that finds it blocks at its own Monitor.Enter until this call has filled
						// or dropped it.
						Monitor.Enter(cacheItem);
					}
				}


				if(!cacheItemCreated)
				{
					// ThreadId names the thread running the add method for this item; a nested
					// GetOrAdd for the same type and key from inside that add method gets default
					// instead of re-entering the reentrant monitor and recursing.
					if(cacheItem.ThreadId == Cpdr.Get<IThreading>().GetCurrentThreadId())
					{
						return default(TValue);
					}

					Monitor.Enter(cacheItem);
				}
					
				try
				{
					// A dropped item, left by an earlier null result or exception, is rebuilt; an
					// existing weak item whose object was collected reads as null and is rebuilt
					// too, with shouldAddItem forcing FillCacheItem.
					if(cacheItemCreated || cacheItem.Dropped)
					{
						cachedObject = GetObjectForCache(key, addMethod, cacheItem);
					}
					else
					{
						cachedObject = GetObjectFromChacheItem(cacheItem);

						if(cachedObject == null)
						{
							cachedObject = GetObjectForCache(key, addMethod, cacheItem);
							shouldAddItem = true;
						}
					}

					// A null from the add method is not cached: the item is marked dropped so the
					// next GetOrAdd calls the add method again.
					if(cachedObject == null)
					{
						cacheItem.Dropped = true;
						cacheItem.ThreadId = -1;
						return default(TValue);
					}
				
					// Asking for a different weakness than stored refills the item, so a strong
					// item requested with isWeak true becomes weak.
					if(cacheItemCreated || cacheItem.Dropped || shouldAddItem || isWeak != cacheItem.IsWeak)
					{
						FillCacheItem<TValue>(cacheItem, key, isWeak, cachedObject);
					}
				}
				catch(Exception)
				{
					// Only a new item needs marking here; GetObjectForCache has already reset
					// ThreadId on an add-method failure.
					if(cacheItemCreated)
					{
						cacheItem.ThreadId = -1;
						cacheItem.Dropped = true;
					}

					throw;
				}
				finally
				{
					Monitor.Exit(cacheItem);
				}

				return (TValue)cachedObject;
			}

			private static object GetObjectForCache<TValue>(TKey key, Func<TKey, TValue> addMethod, CacheItem cacheItem)
			{
				cacheItem.ThreadId = Cpdr.Get<IThreading>().GetCurrentThreadId();

				try
				{
					return addMethod.Invoke(key);
				}
				catch(Exception)
				{
					cacheItem.ThreadId = -1;
					throw;
				}
			}

			private void Cleanup()
			{
				// The count is read without a lock as a cheap check; nothing is done until 128
				// entries are queued, then the queue is drained while _lock is held.
				if(_toCleanup.Count < 128)
				{
					return;
				}

				lock(_lock)
				{
					while(true)
					{
						CleanupItem<TKey> cleanupItem;
						lock(_toCleanup)
						{
							if(_toCleanup.Count > 0)
							{
								cleanupItem = _toCleanup.Dequeue();
							}
							else
							{
								return;
							}
						}

						// An item whose monitor is taken is in use, maybe being filled again, so it stays;
						// waiting for it here, under _lock, would deadlock with an add method that
						// calls GetOrAdd.
						if(cleanupItem.CacheItem != null && cleanupItem.Key != null && Monitor.TryEnter(cleanupItem.CacheItem))
						{
							try
							{
								Dictionary<TKey, CacheItem> dictionary;
								if(!_cache.TryGetValue(cleanupItem.CachedObjectType, out dictionary))
								{
									continue;	
								}

								CacheItem dictionaryCacheItem;
								// An entry already replaced by a different CacheItem for the same
								// key is left alone.
								if(!dictionary.TryGetValue(cleanupItem.Key, out dictionaryCacheItem) || dictionaryCacheItem != cleanupItem.CacheItem)
								{
									continue;
								}

								dictionary.Remove(cleanupItem.Key);
							}
							finally
							{
								Monitor.Exit(cleanupItem.CacheItem);
							}
						}
					}
				}
			}

			private CacheItem FillCacheItem<TValue>(CacheItem cacheItem, TKey key, bool isWeak, object toReturn)
			{
				cacheItem.Dropped = false;
				cacheItem.ThreadId = -1;
				cacheItem.IsWeak = isWeak;

				// The WeakReference points at the wrapper, not the cached object; the wrapper
				// stays reachable through _wrappers only while the object lives.
				if(isWeak)
				{
					cacheItem.Item = null;
					var weakReferenceWrapper = new WeakReferenceWrapper<TKey>();

					weakReferenceWrapper.Cache = this;
					weakReferenceWrapper.CachedObject = toReturn;
					weakReferenceWrapper.CleanupItem.CacheItem = cacheItem;
					weakReferenceWrapper.CleanupItem.CachedObjectType = typeof(TValue);
					weakReferenceWrapper.CleanupItem.Key = key;

					cacheItem.WeakItem = new WeakReference(weakReferenceWrapper);
					_wrappers.AddOrUpdate(toReturn, weakReferenceWrapper);
				}
				else
				{
					cacheItem.Item = toReturn;
					cacheItem.WeakItem = null;
				}

				return cacheItem;
			}

			private object GetObjectFromChacheItem(CacheItem cacheItem)
			{
				if(cacheItem.Dropped)
				{
					return null;
				}

				if(cacheItem.IsWeak)
				{
					var weakReferenceWrapper = cacheItem.WeakItem.Target as WeakReferenceWrapper<TKey>;
					if(weakReferenceWrapper == null)
					{
						return null;
					}
					return weakReferenceWrapper.CachedObject;
				}

				return cacheItem.Item;
			}

		}

		private class WeakReferenceWrapper<TInnerKey>
		{
			/// <summary>
			/// Runs on the finalizer thread, so it locks the queue that Cleanup dequeues from.
			/// </summary>
			~WeakReferenceWrapper() //finalizer
			{
				if(Cache != null && Cache._toCleanup != null)
				{
					lock(Cache._toCleanup)
					{
						Cache._toCleanup.Enqueue(CleanupItem);
					}
				}
			}

			public ObjectCacheInner<TInnerKey> Cache;
			public object CachedObject;
			public CleanupItem<TInnerKey> CleanupItem;
		}

		private class CacheItem
		{
			/// <summary>
			/// Set to the running thread while an add method runs for the item, and back to -1 once
			/// it is filled, dropped or fails.
			/// </summary>
			public int ThreadId;
			public bool Dropped;
			public bool IsWeak;

			public object Item;
			public WeakReference WeakItem;
		}

		private struct CleanupItem<TInnerKey>
		{
			public Type CachedObjectType;
			public TInnerKey Key;
			public CacheItem CacheItem;
		}

		private ObjectCacheInner<long> _cacheLong = new ObjectCacheInner<long>();
		private ObjectCacheInner<string> _cacheString = new ObjectCacheInner<string>();
	}
}
