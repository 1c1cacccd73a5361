/*
 * Checks shared helpers: weighted random picking, probability picking with a fallback,
 * ObjectCache's add-once and weak-entry rules, and password hashing and generation. The
 * ObjectCache tests clear Cpdr and register a threading implementation first. The class is in the
 * GlobalState collection because clearing Cpdr affects other code in the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DalsaNia.CommonTypes;
using DalsaNia.CommonTypes.CpdrDependencies;
using Xunit;

namespace Tests.CommonTypes
{
	[Collection("GlobalState")]
	public class RulesTests
	{
		/// <summary>
		/// Threading on plain threads and the thread pool, registered for the ObjectCache tests.
		/// </summary>
		private class CurrentThreading : IThreading
		{
			public void CreateThread(Action action) { new Thread(() => action()).Start(); }
			public void QueueWorkItem(Action action) { ThreadPool.QueueUserWorkItem(o => action()); }
			public void Sleep(int milliseconds) { Thread.Sleep(milliseconds); }
			public int GetCurrentThreadId() { return Thread.CurrentThread.ManagedThreadId; }
		}

		[Fact]
		public void RandomPickerSkipsZeroWeightsAndRefusesEmpty()
		{
			// Two "always" entries with weights 1 and 2 and one zero-weight entry: in 200 draws
			// the zero-weight value never comes up.
			var picker = new RandomPicker<string>();
			picker.AddValue("never", 0);
			picker.AddValue("always", 1);
			picker.AddValue("always", 2);
			Assert.All(Enumerable.Range(0, 200), i => Assert.Equal("always", picker.GetRandom()));

			// An empty picker throws InvalidOperationException, and picking from an empty array
			// throws ArgumentException.
			Assert.Throws<InvalidOperationException>(() => new RandomPicker<string>().GetRandom());
			Assert.Throws<ArgumentException>(() => RandomPicker<string>.PickAny(new string[0]));
		}

		[Fact]
		public void ProbabilityHelperNormalizesWeightsOrFallsBack()
		{
			// With normalizing, weights 0, 5 and 5 split all picks between 2 and 3, and the
			// fallback -1 never appears.
			var normalized = new[] { new ProbabilityHelperItem<int>(1, 0), new ProbabilityHelperItem<int>(2, 5), new ProbabilityHelperItem<int>(3, 5) };
			var picks = Enumerable.Range(0, 400).Select(i => ProbabilityHelper.Pick(normalized, -1, true)).ToList();
			Assert.DoesNotContain(1, picks);
			Assert.DoesNotContain(-1, picks);
			Assert.Contains(2, picks);
			Assert.Contains(3, picks);

			var partial = new[] { new ProbabilityHelperItem<int>(1, 10) };
			// A single weight of 10 without normalizing gives both 1 and the fallback -1 within
			// 400 picks.
			var partialPicks = Enumerable.Range(0, 400).Select(i => ProbabilityHelper.Pick(partial, -1, false)).ToList();
			Assert.Contains(-1, partialPicks);
			Assert.Contains(1, partialPicks);
		}

		[Fact]
		public void ObjectCacheAddsOnceRetriesAfterFailureAndSkipsNull()
		{
			Cpdr.Clear();
			Cpdr.Add<IThreading>(new CurrentThreading());
			var cache = new ObjectCache();
			// Counts how many times the factory runs.
			var calls = 0;
			Func<long, string> add = key => { calls++; return "value" + key; };

			Assert.Equal("value1", cache.GetOrAdd(1L, false, add));
			Assert.Equal("value1", cache.GetOrAdd(1L, false, add));
			Assert.Equal(1, calls);
			Assert.Equal("value1", cache.Get<string>(1L));
			Assert.Null(cache.Get<string>(2L));

			// A throwing factory leaves no entry, so the next call runs its own factory.
			Assert.Throws<InvalidOperationException>(() => cache.GetOrAdd<string>("k", false, k => { throw new InvalidOperationException(); }));
			Assert.Equal("again", cache.GetOrAdd("k", false, k => "again"));

			// A null result is not cached, so the next call adds its value.
			Assert.Null(cache.GetOrAdd<string>("n", false, k => null));
			Assert.Equal("later", cache.GetOrAdd("n", false, k => "later"));
		}

		[Fact]
		public void ObjectCacheKeepsAWeakEntryWhileItsObjectIsUsed()
		{
			Cpdr.Clear();
			Cpdr.Add<IThreading>(new CurrentThreading());
			var cache = new ObjectCache();
			// The local variable keeps the object reachable through both collections, so the entry
			// must survive. Getting the same instance back shows the second factory never ran.
			var used = cache.GetOrAdd(1L, key => new object());

			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
			Assert.Same(used, cache.GetOrAdd(1L, key => new object()));
		}

		[Fact]
		public void PasswordHashIgnoresEmailCaseAndSpaces()
		{
			// The email is trimmed and lowercased before hashing, while the password keeps its
			// case. Generated passwords are six capital letters.
			Assert.Equal(PasswordHelper.SaltAndCompute(" User@Mail.com ", "secret"), PasswordHelper.SaltAndCompute("user@mail.com", "secret"));
			Assert.NotEqual(PasswordHelper.SaltAndCompute("user@mail.com", "secret"), PasswordHelper.SaltAndCompute("user@mail.com", "Secret"));
			Assert.Matches("^[A-Z]{6}$", PasswordHelper.GeneratePassword());
		}
	}
}
