/*
 * Quaternion of four floats whose components can be set only within the struct.
 */
namespace DalsaNia.CommonTypes.Geometry
{
	public struct QuaternionTG
	{
		public float X { get; private set; }
		public float Y { get; private set; }
		public float Z { get; private set; }
		public float W { get; private set; }
	}
}
