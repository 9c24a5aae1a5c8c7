// Stands in for MD5Managed and MD5Core of the NI authentication client package: managed MD5 (BouncyCastle),
// since System MD5 throws in the browser.
using System.Text;
using Org.BouncyCastle.Crypto.Digests;

namespace NationalInstruments.Security.Authentication.Client
{
    /// <summary>MD5 that runs in the browser.</summary>
    public class MD5Managed
    {
        public byte[] ComputeHash(byte[] buffer)
        {
            var digest = new MD5Digest();
            digest.BlockUpdate(buffer, 0, buffer.Length);
            var hash = new byte[digest.GetDigestSize()];
            digest.DoFinal(hash, 0);
            return hash;
        }
    }

    /// <summary>MD5 of a string.</summary>
    public static class MD5Core
    {
        public static byte[] GetHash(string input) => GetHash(input, Encoding.UTF8);

        public static byte[] GetHash(string input, Encoding encoding) => new MD5Managed().ComputeHash(encoding.GetBytes(input));
    }
}
