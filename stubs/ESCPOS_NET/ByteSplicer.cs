// Stand-in for ESCPOS_NET.Utilities.ByteSplicer (ESCPOS_NET, not served here): joins command byte arrays.
using System;

namespace ESCPOS_NET.Utilities
{
    public static class ByteSplicer
    {
        /// <summary>Concatenates the arrays in order; null arrays are skipped.</summary>
        public static byte[] Combine(params byte[][] byteArrays)
        {
            var length = 0;
            foreach (var array in byteArrays)
            {
                length += array?.Length ?? 0;
            }

            var result = new byte[length];
            var offset = 0;
            foreach (var array in byteArrays)
            {
                if (array is null)
                {
                    continue;
                }
                Buffer.BlockCopy(array, 0, result, offset, array.Length);
                offset += array.Length;
            }
            return result;
        }
    }
}
