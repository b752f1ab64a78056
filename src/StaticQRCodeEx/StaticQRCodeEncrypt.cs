/*
 * Implements IEncrypt statelessly by passing text straight to BlowJobs.BJNetComm routines, and
 * declares the tip message types.
 */
using UtilsLib.EncryptUtils;
using System.Security.Cryptography;

namespace Reformer.Parking.Machine.StaticQRCodeEx
{
    public class StaticQRCodeEncrypt : IEncrypt
    {
        public string Encrypt(string Text)
        {
            return BlowJobs.BJNetComm.encString_RC4_2(Text);
        }

        /// <summary>
        /// Decrypt calls a different routine from Encrypt, so round-tripping relies on decString
        /// undoing encString_RC4_2.
        /// </summary>
        public string Decrypt(string Text)
        {
            return BlowJobs.BJNetComm.decString(Text);
        }
    }
}

namespace Reformer.Parking.Machine
{
    /// <summary>
    /// Values are implicit, so Discount_Invalid is 0 and QRCode_Invalid is 1; reordering members
    /// changes them.
    /// </summary>
    public enum TipsMessageType
    {

        /// <summary>
        /// 折扣凭证无效
        /// </summary>
        Discount_Invalid,

        /// <summary>
        /// 静态码无效
        /// </summary>
        QRCode_Invalid,
    }
}
