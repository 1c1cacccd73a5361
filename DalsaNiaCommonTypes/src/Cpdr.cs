/*
 * Holds one shared instance per type, keyed by the compile-time type argument rather than the
 * runtime type; Clear empties it and re-registers the default networking and logger instances.
 */
using System;
using DalsaNia.CommonTypes.CpdrDependencies;
using System.Collections.Generic;

namespace DalsaNia.CommonTypes
{
	public static class Cpdr
	{
		private static Dictionary<Type, object> _typeToInstance;

		public static Logger Logger { get { return Get<Logger>(); } }

		static Cpdr()
		{
			_typeToInstance = new Dictionary<Type, object>();
			Clear();
		}

		public static void Clear()
		{
			_typeToInstance.Clear();

			Add(new HttpJsonNetworking());
			Add(new Logger());
		}

		public static T Get<T>()
		{
			object instance;

			if(!_typeToInstance.TryGetValue(typeof(T), out instance))
			{
				return default(T);
			}

			return (T)instance;
		}

		/// <summary>
		/// Dictionary.Add throws on a type already present, so a default set up by Clear cannot be
		/// replaced by calling Add again.
		/// </summary>
		public static void Add<T>(T dependency)
		{
			_typeToInstance.Add(typeof(T), dependency);
		}
	}
}
