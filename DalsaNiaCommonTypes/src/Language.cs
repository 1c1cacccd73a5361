/*
 * Defines a closed set of languages built once in the static constructor; the private constructor
 * makes these the only instances, so reference comparison and dictionary keys work on them.
 */
using System.Collections.Generic;

namespace DalsaNia.CommonTypes
{
	public class Language 
	{
		private static Language[] _languages;

		public int Id { get; private set; }
		public string Name { get; private set; }

		public static Language English
		{
			get
			{
				return _languages[1];
			}
		}

		public static Language Russian
		{
			get
			{
				return _languages[2];
			}
		}

		static Language()
		{
			// Slot 0 stays null so ids index the array directly; GetById returns null for 0 and
			// for any id outside 0..2, and GetAll starts at 1.
			_languages = new Language[3];
			_languages[1] = new Language(1, "English");
			_languages[2] = new Language(2, "Русский");
		}

		public static Language GetById(int id)
		{
			if(id < 0 || id >= _languages.Length)
			{
				return null;
			}
			return _languages[id];
		}

		public static IEnumerable<Language> GetAll()
		{
			for(int i = 1; i < _languages.Length; i++)
			{
				yield return _languages[i];
			}
		}

		private Language(int id, string name)
		{
			Id = id;
			Name = name;
		}
	}
}
