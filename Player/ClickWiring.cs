using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
	/// <summary>
	/// A prefab's persistent click listeners, which Instantiate carries over as the engine does: each
	/// entry "path:Method" makes the button at path under this object call the public method of a
	/// script on this object (with the button's object when the method takes one).
	/// </summary>
	public class ClickWiring : MonoBehaviour
	{
		public List<string> Entries = new List<string>();

		private void Awake()
		{
			foreach(var entry in Entries)
			{
				var parts = entry.Split(':');
				var button = transform.Find(parts[0]).gameObject;
				var target = GetComponents<MonoBehaviour>().First(m => m.GetType().GetMethod(parts[1]) != null);
				Scenes.Wire(button, target, parts[1]);
			}
		}
	}
}
