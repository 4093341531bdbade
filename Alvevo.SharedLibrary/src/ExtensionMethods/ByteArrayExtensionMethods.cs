/*
 * Splits a byte array into consecutive chunks of a fixed size, with any shorter remainder as the
 * last chunk.
 */
using System;
using System.Linq;

namespace Alvevo.SharedLibrary.ExtensionMethods
{
    public static class ByteArrayExtensionMethods
    {
        public static byte[][] Split(this byte[] buffer, int blockSize)
        {
            // Rounds up: a 10-byte buffer with blockSize 4 gives 3 blocks of 4, 4 and 2 bytes, and
            // an empty buffer gives an empty array.
            int blocks = (buffer.Length + blockSize - 1) / blockSize;
            byte[][] result = new byte[blocks][];
            int offset = 0;

            for (int i = 0; i < result.Length; ++i, offset += blockSize)
            {
                result[i] = new byte[Math.Min(blockSize, buffer.Length - offset)];
                Array.Copy(buffer, offset, result[i], 0, result[i].Length);
            }
            return result;
        }
    }
}
