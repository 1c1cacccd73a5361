// Plain stand-in of Unity (UnityEngine) for the Player: coroutines and what they can wait for.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public void Reset()
		{
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
		object _wait;
		float _until;
		int _frame;
		bool _done;

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			var c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
			c._stack.Push(routine);
			EngineHost.coroutines.Add(c);
			c.Step();
			return c;
		}

		internal void Stop()
		{
			_done = true;
			EngineHost.coroutines.Remove(this);
		}

		internal static void RunAll()
		{
			var stepped = true;
			while (stepped)
			{
				stepped = false;
				foreach (var c in EngineHost.coroutines.ToArray())
				{
					if (c._done)
						continue;
					if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy)
						c.Stop();
					else if (c._frame != Time.frameCount && c.Ready())
					{
						c.Step();
						stepped = true;
					}
				}
			}
		}

		bool Ready()
		{
			if (_wait is WaitForSeconds)
				return Time.time >= _until;
			if (_wait is Coroutine c)
				return c._done;
			if (_wait is AsyncOperation op)
				return op.isDone;
			if (_wait is CustomYieldInstruction custom)
				return !custom.keepWaiting;
			return true;
		}

		void Step()
		{
			_frame = Time.frameCount;
			while (!_done)
			{
				var top = _stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Stop();
					return;
				}
				if (!more)
				{
					_stack.Pop();
					if (_stack.Count == 0)
						Stop();
					continue;
				}
				_wait = top.Current;
				if (_wait is IEnumerator nested && !(_wait is CustomYieldInstruction))
				{
					_stack.Push(nested);
					continue;
				}
				if (_wait is WaitForSeconds w)
					_until = Time.time + w.seconds;
				return;
			}
		}
	}
}
