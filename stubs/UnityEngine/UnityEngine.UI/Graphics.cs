// Plain stand-in of Unity (UnityEngine.UI) for the Player: graphics as plain state, no rendering.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		public Color color { get; set; } = Color.white;
		Material _material;

		/// <summary>
		/// Without its own material a graphic gives the default UI material, as in Unity.
		/// </summary>
		public virtual Material material
		{
			get { return _material ?? (Material)Resources.Load("Default-UI-Material", typeof(Material)); }
			set { _material = value; }
		}
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
	}

	public class Text : Graphic
	{
		public virtual string text { get; set; } = "";
		public TextAnchor alignment { get; set; }
	}

	public class Image : Graphic
	{
		public Sprite sprite { get; set; }
	}

	public class CanvasScaler : UIBehaviour
	{
		public enum ScaleMode
		{
			ScaleWithScreenSize = 1
		}

		public ScaleMode uiScaleMode { get; set; }
		public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
		public float matchWidthOrHeight { get; set; }
	}

	public class GraphicRaycaster : UIBehaviour
	{
	}

	public abstract class LayoutGroup : UIBehaviour
	{
		public RectOffset padding { get; set; } = new RectOffset();
	}

	public class GridLayoutGroup : LayoutGroup
	{
		public Vector2 cellSize { get; set; } = new Vector2(100, 100);
	}
}
