/*
 * Supplies locale values: GetLocale returns _locale when it is not null and "en" otherwise, while
 * GetRegion and GetFullLocale always return "US" and "en-US".
 */
namespace NorroVel.Tools
{
    public static class LocaleTool
    {
        private static string _locale;

        public static string GetLocale()
        {
            if (_locale != null)
            {
                return _locale;
            }
            
            return "en";
        }

        public static string GetRegion()
        {
            return "US";
        }
        
        public static string GetFullLocale()
        {
            return "en-US";
        }
    }
}
