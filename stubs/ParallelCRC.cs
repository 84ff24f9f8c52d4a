// Stand-in for the CRC32 library's ParallelCRC: the standard CRC-32, handed on to Crc32.NET.
namespace CRC32
{
    public static class ParallelCRC
    {
        public static uint Compute(byte[] data)
        {
            return Force.Crc32.Crc32Algorithm.Compute(data);
        }
    }
}
