/*
 * Key in the Initialize properties that replaces the default log4net section name.
 */
using Autodesk.Dorvanex;

namespace Autodesk.Dorvanex.Diagnostics.log4net
{
    public static class Log4NetProperties
    {
        public const string Section = "log4net.Section";
    }
}
