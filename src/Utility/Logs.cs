using TracerX;

namespace Utility
{
    /// <summary>
    /// Log of the audit, report and endpoint code.
    /// </summary>
    public static class RALRAREXLog
    {
        public static readonly Logger Log = Logger.GetLogger("RALRAREX");

        public static void Info(object o)
        {
            Log.Info(o);
        }

        public static void Error(object o)
        {
            Log.Error(o);
        }
    }

    /// <summary>
    /// Log of the SQLite, cloud and activation code.
    /// </summary>
    public static class BSSLog
    {
        public static readonly Logger Log = Logger.GetLogger("BSS");

        public static void Error(object o)
        {
            Log.Error(o);
        }
    }
}
