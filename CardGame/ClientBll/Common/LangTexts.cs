using System;
using System.Collections.Concurrent;
using DalsaNia.CommonTypes;
using DalsaNia.CommonTypes.DB;

namespace CardGame.ClientBll.Common
{
	/// <summary>
	/// An object's texts in a Lang table of the content database, read through one ObjectTextCache; each has a Name and
	/// a Description.
	/// </summary>
	public abstract class LangTexts
	{
		private readonly ObjectTextCache _texts;

		protected LangTexts(ISqlDB contentDB, int id, string table)
		{
			_texts = ObjectTextCache.Create(contentDB, id, table);
		}

		public string Name { get { return GetText("Name"); } }
		public string Description { get { return GetText("Description"); } }

		protected string GetText(string column)
		{
			lock(_texts)
			{
				return _texts.Get(column);
			}
		}
	}

	/// <summary>
	/// The texts of a catalogue's template.
	/// </summary>
	public abstract class TemplateTexts<TTemplate> : LangTexts
	{
		protected TemplateTexts(TTemplate template, int id, ISqlDB contentDB, string table) : base(contentDB, id, table)
		{
			Template = template;
		}

		public TTemplate Template { get; private set; }
	}

	/// <summary>
	/// The texts of a catalogue's objects, each made once on first use.
	/// </summary>
	public abstract class LangTextsCollection<TId, T> where T : class
	{
		private readonly Func<TId, T> _create;
		private readonly ConcurrentDictionary<TId, T> _items = new ConcurrentDictionary<TId, T>();

		protected LangTextsCollection(Func<TId, T> create)
		{
			_create = create;
		}

		public T GetById(TId id)
		{
			return _items.GetOrAdd(id, _create);
		}

		/// <summary>
		/// Null for no template.
		/// </summary>
		protected static T Create<TTemplate>(TTemplate template, Func<TTemplate, T> create) where TTemplate : class
		{
			return template == null ? null : create(template);
		}
	}
}
