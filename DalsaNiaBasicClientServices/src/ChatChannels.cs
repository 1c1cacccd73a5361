namespace DalsaNia.BasicClientServices
{
	// Do not renumber these values! There may be some code in the server or in clients that use the integer
	// representation instead of symbolic names.
	public enum ChatChannels
	{
		Test = 0,
		Azedeem = 1
	}
}
