/*
 * Exposes one shared StringLibrary through an instance property; every LocalizedStrings object
 * returns the same one.
 */
namespace Common.Resources
{
    public class LocalizedStrings
    {
        private static StringLibrary sl = new StringLibrary();
        public LocalizedStrings() 
        {
        }
        public StringLibrary Resource
        {
            get
            {
                return sl;
            }
        }
    }
}
