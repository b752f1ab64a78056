// Stand-in for BlowJobs.BJNetComm: the QR link's encoding, RC4 over UTF-8 written as upper-case hex.
using System;
using System.Text;

namespace BlowJobs
{
    public static class BJNetComm
    {
        /// <summary>
        /// RC4 key shared with the cloud
        /// </summary>
        public static string RC4Key = "Reformer.Parking";

        public static string encString_RC4_2(string text)
        {
            return Convert.ToHexString(RC4(Encoding.UTF8.GetBytes(text)));
        }

        public static string decString(string text)
        {
            return Encoding.UTF8.GetString(RC4(Convert.FromHexString(text)));
        }

        private static byte[] RC4(byte[] data)
        {
            byte[] key = Encoding.UTF8.GetBytes(RC4Key);
            byte[] s = new byte[256];
            for (int i = 0; i < 256; i++) s[i] = (byte)i;
            for (int i = 0, j = 0; i < 256; i++)
            {
                j = (j + s[i] + key[i % key.Length]) & 255;
                (s[i], s[j]) = (s[j], s[i]);
            }
            byte[] result = new byte[data.Length];
            for (int n = 0, i = 0, j = 0; n < data.Length; n++)
            {
                i = (i + 1) & 255;
                j = (j + s[i]) & 255;
                (s[i], s[j]) = (s[j], s[i]);
                result[n] = (byte)(data[n] ^ s[(s[i] + s[j]) & 255]);
            }
            return result;
        }
    }
}
