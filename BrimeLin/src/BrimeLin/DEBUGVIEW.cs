/*
 * Formats the message with its arguments and writes it to trace listeners; calls compile away
 * unless DEBUG or TRACE is defined.
 */
using System.Diagnostics;

namespace BrimeLin
{
    public class DEBUGVIEW
    {
        [Conditional("DEBUG")]
        [Conditional("TRACE")]
        public static void DebugView(string strDebug, params object[] args)
        {
            Trace.WriteLine(string.Format(strDebug, args));
        }
    }
}
