using System;

namespace IXLANO.UDP
{
    /// <summary>
    /// Reads a datagram front to back: each nextBytes call returns the next bytes after the ones
    /// already read.
    /// </summary>
    public class ByteArrayManager
    {
        private readonly byte[] data;
        private int position;

        public ByteArrayManager(byte[] data)
        {
            this.data = data;
        }

        /// <summary>
        /// Reading past the end throws ArgumentException from Array.Copy.
        /// </summary>
        public byte[] nextBytes(int count)
        {
            byte[] result = new byte[count];
            Array.Copy(data, position, result, 0, count);
            position += count;
            return result;
        }
    }
}
