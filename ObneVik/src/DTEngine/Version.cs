/*
 * Compile-time identity constants for the product: name strings, an id, the numeric major, minor,
 * release and build parts, a preformatted version string, plus separate values for the driver, a
 * bus service and a toolbar.
 */
using System;

namespace DTEngine
{
	public static class Version
	{
		public const string	COMPANY_NAME		= "JalraLia Ltd";
		public const string PRODUCT_NAME		= "DAEMON Tools Lite";
        public const string PRODUCT_NAME_DRIVER = "DAEMON Tools";
        public const string PRODUCT_ID 			= "DTLite";
		public const int	VERSION_MAJOR		= 10;
		public const int	VERSION_MINOR		= 3;
		public const int	VERSION_RELEASE		= 0;
		public const int    VERSION_BUILD		= 156;
        /// <summary>
        /// VERSION_STRING is a literal, not built from the numeric fields, so both must change
        /// together.
        /// </summary>
        public const string VERSION_STRING      = "10.3.0.0156";
        public const int    VERSION_RELEASE_DRIVER = 0;
        public const int    VERSION_DSBUSSERVICE = 1;
        public const string TOOLBAR_VERSION_STRING = "1.1.9";
		public const int	DTLITE				= 1;
        public const string STR_COPYRIGHT       = "© 2007-2015 JalraLia Ltd.";
		
	}
}
