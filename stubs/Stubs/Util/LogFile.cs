// Stand-in for Util.LogFile, the host's general log: one console line each.
using System;

namespace Util
{
    public static class LogFile
    {
        public static void WriteErrorLogMessage(string msg)
        {
            Console.WriteLine("[LogFile] " + msg);
        }
    }
}
