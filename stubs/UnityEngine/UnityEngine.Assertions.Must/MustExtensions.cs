// Plain stand-in of Unity (UnityEngine.Assertions.Must) for the Player: placeholder so the imported namespace exists.
namespace UnityEngine.Assertions.Must
{
	public static class MustExtensions
	{
	}
}
