/*
 * Facade with zlib-style names: the init calls fill in default method, window bits and memory
 * level, and the other calls forward to XDeflate or XInflate. Adler32 computes the Adler-32
 * checksum itself.
 */
namespace Xceed.Compression.CompressionEngine.Managed
{
  internal class XZLib
  {
    internal enum Constant
    {
      Z_DEFLATED = 8,
      Z_DEFLATED64 = 9,
      MAX_WBITS = 15, /* 32K LZ77 window */
      MAX_WBITS64 = 16, /* 64K LZ77 window */
      /// <summary>
      /// Defaults to the 15-bit, 32K window.
      /// </summary>
      DEF_WBITS = MAX_WBITS,
      PRESET_DICT = 0x20, /* preset dictionary flag in zlib header */
      MAX_MEM_LEVEL = 9,
      DEF_MEM_LEVEL = 8
    };

    internal static ReturnCode DeflateInit(z_stream_s strm, int level)
    {
      // Uses method 8, a 15-bit window, memory level 8 and the default strategy.
      return DeflateInit2(strm, level, (int)Constant.Z_DEFLATED, (int)Constant.DEF_WBITS, (int)Constant.DEF_MEM_LEVEL, CompressionStrategy.Z_DEFAULT_STRATEGY);
    }

    internal static ReturnCode Deflate(z_stream_s strm, FlushValue flush)
    {
      return XDeflate.deflate(strm, flush);
    }

    internal static ReturnCode DeflateEnd(z_stream_s strm)
    {
      return XDeflate.deflateEnd(strm);
    }

    internal static ReturnCode InflateInit(ref z_stream_s strm)
    {
      // Sets up method 8 with a 15-bit window; method 9 or a 16-bit window needs InflateInit2.
      return InflateInit2(ref strm, (int)Constant.Z_DEFLATED, (int)Constant.DEF_WBITS);
    }

    internal static ReturnCode Inflate(ref z_stream_s z, FlushValue f)
    {
      return XInflate.inflate(ref z, f);
    }

    internal static ReturnCode InflateEnd(ref z_stream_s z)
    {
      return XInflate.InflateEnd(ref z);
    }

    internal static ReturnCode DeflateInit2(z_stream_s strm, int level, int method, int windowBits, int memLevel, CompressionStrategy strategy)
    {
      return XDeflate.DeflateInit(strm, level, method, windowBits, memLevel, strategy);
    }

    internal static ReturnCode DeflateReset(z_stream_s strm)
    {
      return XDeflate.deflateReset(strm);
    }

    internal static ReturnCode DeflateParams(z_stream_s strm, int level, CompressionStrategy strategy)
    {
      return XDeflate.deflateParams(strm, level, strategy);
    }

    internal static ReturnCode InflateInit2(ref z_stream_s strm, int method, int windowBits)
    {
      return XInflate.InflateInit(ref strm, method, windowBits);
    }

    internal static ReturnCode InflateReset(ref z_stream_s strm)
    {
      return XInflate.InflateReset(ref strm);
    }

    /// <summary>
    /// Continues a running Adler-32 from adler, which is 1 at the start: s1 is the byte sum in the
    /// low half, s2 the sum of the s1 values in the high half. For the single byte 97 starting from
    /// 1, s1 = 98 and s2 = 98, giving 0x00620062. A null buffer returns 1 and ignores adler.
    /// </summary>
    internal static uint Adler32(uint adler, byte[] buf, uint startindex, uint len)
    {
      uint s1 = adler & 0xffff;
      uint s2 = (adler >> 16) & 0xffff;
      // BASE is the largest prime below 65536; NMAX caps how many bytes are added before s1 and s2
      // could overflow a uint.
      const int BASE = 65521;      
      const int NMAX = 5552;
      int k;

      if ( buf == null )
        return 1;

      while (len > 0)
      {
        k = (int)(len < NMAX ? len : NMAX);
        len -= (uint)k;
        // Adds 16 bytes per pass, and the loop after this one handles the rest.
        while (k >= 16)
        {
          s1 += buf[startindex++];
          s2 += s1;
          s1 += buf[startindex++]; s2 += s1;
          s1 += buf[startindex++]; s2 += s1;
          s1 += buf[startindex++]; s2 += s1;
          s1 += buf[startindex++]; s2 += s1;
          s1 += buf[startindex++]; s2 += s1;
          s1 += buf[startindex++]; s2 += s1;
          s1 += buf[startindex++]; s2 += s1;
          s1 += buf[startindex++]; s2 += s1;
          s1 += buf[startindex++]; s2 += s1;
          s1 += buf[startindex++]; s2 += s1;
          s1 += buf[startindex++]; s2 += s1;
          s1 += buf[startindex++]; s2 += s1;
          s1 += buf[startindex++]; s2 += s1;
          s1 += buf[startindex++]; s2 += s1;
          s1 += buf[startindex++]; s2 += s1;
          k -= 16;
        }
        if (k != 0)
        {
          do
          {
            s1 += buf[startindex++];
            s2 += s1;
          } while (--k != 0);
        }
        // Both sums are reduced once for each block of at most NMAX bytes.
        s1 %= BASE;
        s2 %= BASE;
      }
      return (s2 << 16) | s1;
    }
  }
}
