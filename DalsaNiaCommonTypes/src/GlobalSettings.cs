/*
 * Stores the process-wide current language, reading as English until set and rejecting null.
 */
namespace DalsaNia.CommonTypes
{
	public static class GlobalSettings 
	{
		private static Language _language;
		
		public static Language Language 
		{
			get
			{
				return _language ?? Language.English;
			}
			set
			{
				if(value == null)
				{
					throw new System.ArgumentNullException();
				}
				_language = value;
			}
		}
	}
}
