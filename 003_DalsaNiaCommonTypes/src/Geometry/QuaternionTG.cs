namespace DalsaNia.CommonTypes.Geometry
{
	public struct QuaternionTG
	{
		public float X { get; private set; }
		public float Y { get; private set; }
		public float Z { get; private set; }
		public float W { get; private set; }

		public QuaternionTG(float x, float y, float z, float w)
			: this()
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}
	}
}
