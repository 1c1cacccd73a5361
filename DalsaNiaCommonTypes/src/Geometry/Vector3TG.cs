/*
 * Three-float vector, read-only from outside and filled by its constructor.
 */
namespace DalsaNia.CommonTypes.Geometry
{
	public struct Vector3TG
	{
		public float X { get; private set; }
		public float Y { get; private set; }
		public float Z { get; private set; }

		public Vector3TG(float x, float y, float z)
			: this()
		{
			X = x;
			Y = y;
			Z = z;
		}
	}
}
