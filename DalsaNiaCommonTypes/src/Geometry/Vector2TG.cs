/*
 * Two-float vector whose components can be set only within the struct.
 */
namespace DalsaNia.CommonTypes.Geometry
{
	public struct Vector2TG
	{
		public float X { get; private set; }
		public float Y { get; private set; }
	}
}
