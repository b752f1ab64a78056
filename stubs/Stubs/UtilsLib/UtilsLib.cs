// Stand-in for UtilsLib: the log and encryption interfaces the plug-in implements.
namespace UtilsLib.IO.Log
{
    public interface ILog
    {
        void WriteLogMessage(string msg);
        void WriteErrorLogMessage(string msg);
    }
}

namespace UtilsLib.EncryptUtils
{
    public interface IEncrypt
    {
        string Encrypt(string Text);
        string Decrypt(string Text);
    }
}
