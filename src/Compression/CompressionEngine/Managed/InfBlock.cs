using System;

namespace Xceed.Compression.CompressionEngine.Managed
{
  /// <summary>
  /// Block decoder: stored, fixed and dynamic Huffman blocks, with Deflate64 when the stream's
  /// method is Z_DEFLATED64. Decoded bytes go through a window of w bytes, which is handed out as
  /// the output has room and kept for back-references. Input is taken one byte at a time, only
  /// when the next code needs more bits, so no byte past the final block is consumed.
  /// </summary>
  internal class InfBlock
  {
    internal enum inflate_block_mode
    {
      TYPE = 0,   // get type bits (3, including end bit)
      LENS = 1,   // get lengths for stored
      STORED = 2, // processing stored block
      TABLE = 3,  // get table lengths
      BTREE = 4,  // get bit lengths tree for a dynamic block
      DTREE = 5,  // get length, distance trees for a dynamic block
      CODES = 6,  // processing fixed or dynamic block
      DIST = 7,   // get the distance of a match
      COPY = 8,   // copy the match from the window
      DRY = 9,    // output remaining window bytes
      DONE = 10,  // finished last block, done
      BAD = 11    // got a data error--stuck here
    };

    /// <summary>
    /// A canonical Huffman code: the number of codes of each length, and the symbols in code order.
    /// </summary>
    internal class inflate_huft
    {
      internal inflate_huft( int n )
      {
        count = new short[MAXBITS + 1];
        symbol = new short[n];
      }

      internal short[] count;
      internal short[] symbol;
    }

    internal class inflate_blocks_state
    {
      internal inflate_block_mode mode;
      internal bool last;          // true if this block is the last block
      internal ulong bitb;         // bit buffer
      internal int bitk;           // bits in bit buffer
      internal uint left;          // bytes left to copy, stored or matched
      internal uint dist;          // distance of the match being copied
      internal int nlen;           // literal/length codes of a dynamic block
      internal int ndist;          // distance codes of a dynamic block
      internal int ncode;          // bit length codes of a dynamic block
      internal int index;          // lengths read so far
      internal short[] lens;       // bit lengths of the codes being read
      internal inflate_huft ltree; // literal/length tree (the bit length tree while reading it)
      internal inflate_huft dtree; // distance tree
      internal byte[] window;      // sliding window
      internal uint write;         // window write index
      internal uint pending;       // bytes written to the window and not yet handed out
      internal uint whave;         // valid bytes in the window, for back-references
      internal bool checkfn;       // keep an Adler-32 of the output
      internal uint check;         // check on output
    }

    private const int MAXBITS = 15;

    // Tables for deflate from PKZIP's appnote.txt, shared with XDeflate. Deflate64 gives length
    // code 285 a base of 3 with 16 extra bits, and adds distance codes 30 and 31.
    internal static readonly int[] cplens = { // Copy lengths for literal codes 257..285
      3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31,
      35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258 };
    internal static readonly int[] cplext = { // Extra bits for literal codes 257..285
      0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2,
      3, 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 5, 0 };
    internal static readonly int[] cpdist = { // Copy offsets for distance codes 0..31
      1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193,
      257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145,
      8193, 12289, 16385, 24577, 32769, 49153 };
    internal static readonly int[] cpdext = { // Extra bits for distance codes
      0, 0, 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6,
      7, 7, 8, 8, 9, 9, 10, 10, 11, 11,
      12, 12, 13, 13, 14, 14 };

    // Order of the bit length code lengths
    private static readonly int[] border = {
      16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };

    private static readonly inflate_huft fixed_tl = fixed_tree( true );
    private static readonly inflate_huft fixed_td = fixed_tree( false );

    internal static inflate_blocks_state inflate_blocks_new( ref z_stream_s z, bool checkfn, uint w )
    {
      inflate_blocks_state s = new inflate_blocks_state();
      s.lens = new short[286 + 32];
      s.window = new byte[w];
      s.checkfn = checkfn;
      uint c = 0;
      inflate_blocks_reset( s, ref z, ref c );
      return s;
    }

    /// <summary>
    /// Hands the check of the output so far back through c, then starts a new stream.
    /// </summary>
    internal static void inflate_blocks_reset( inflate_blocks_state s, ref z_stream_s z, ref uint c )
    {
      c = s.check;
      s.mode = inflate_block_mode.TYPE;
      s.bitb = 0;
      s.bitk = 0;
      s.write = s.pending = s.whave = 0;
      if( s.checkfn )
        z.adler = s.check = XZLib.Adler32( 0, null, 0, 0 );
    }

    internal static void inflate_blocks_free( ref inflate_blocks_state s, ref z_stream_s z )
    {
      s = null;
    }

    internal static ReturnCode inflate_blocks( ref inflate_blocks_state s, ref z_stream_s z, ReturnCode r )
    {
      bool deflate64 = ((XInflate.internal_state) z.state).compMethod == (int) XZLib.Constant.Z_DEFLATED64;
      if( deflate64 && s.window.Length < 0x10000 && s.whave == 0 )
        s.window = new byte[0x10000];
      uint wsize = (uint) s.window.Length;
      int c, n, e;

      while( true )
      {
        switch( s.mode )
        {
          case inflate_block_mode.TYPE:
            if( !NEEDBITS( s, z, ref r, 3 ) )
              return inflate_flush( s, z, r );
            s.last = ( s.bitb & 1 ) != 0;
            c = (int) ( s.bitb >> 1 ) & 3;
            DUMPBITS( s, 3 );
            if( c == 0 )
            {
              // stored: go to a byte boundary
              DUMPBITS( s, s.bitk & 7 );
              s.mode = inflate_block_mode.LENS;
            }
            else if( c == 1 )
            {
              s.ltree = fixed_tl;
              s.dtree = fixed_td;
              s.mode = inflate_block_mode.CODES;
            }
            else if( c == 2 )
              s.mode = inflate_block_mode.TABLE;
            else
              return bad( s, z, "invalid block type" );
            break;

          case inflate_block_mode.LENS:
            if( !NEEDBITS( s, z, ref r, 32 ) )
              return inflate_flush( s, z, r );
            if( ( ( ~s.bitb >> 16 ) & 0xffff ) != ( s.bitb & 0xffff ) )
              return bad( s, z, "invalid stored block lengths" );
            s.left = (uint) ( s.bitb & 0xffff );
            DUMPBITS( s, 32 );
            s.mode = ( s.left != 0 ) ? inflate_block_mode.STORED : end_of_block( s );
            break;

          case inflate_block_mode.STORED:
            if( z.avail_in == 0 || !NEEDOUT( s, z, ref r ) )
              return inflate_flush( s, z, r );
            uint t = Math.Min( Math.Min( s.left, z.avail_in ), Math.Min( wsize - s.pending, wsize - s.write ) );
            Array.Copy( z.next_in, z.next_in_index, s.window, s.write, t );
            z.next_in_index += t;
            z.avail_in -= t;
            z.total_in += t;
            r = ReturnCode.Z_OK;
            WROTE( s, t );
            s.left -= t;
            if( s.left == 0 )
              s.mode = end_of_block( s );
            break;

          case inflate_block_mode.TABLE:
            if( !NEEDBITS( s, z, ref r, 14 ) )
              return inflate_flush( s, z, r );
            s.nlen = (int) ( s.bitb & 0x1f ) + 257;
            s.ndist = (int) ( ( s.bitb >> 5 ) & 0x1f ) + 1;
            s.ncode = (int) ( ( s.bitb >> 10 ) & 0xf ) + 4;
            DUMPBITS( s, 14 );
            if( s.nlen > 286 || s.ndist > ( deflate64 ? 32 : 30 ) )
              return bad( s, z, "too many length or distance symbols" );
            s.index = 0;
            s.mode = inflate_block_mode.BTREE;
            break;

          case inflate_block_mode.BTREE:
            while( s.index < s.ncode )
            {
              if( !NEEDBITS( s, z, ref r, 3 ) )
                return inflate_flush( s, z, r );
              s.lens[border[s.index++]] = (short) ( s.bitb & 7 );
              DUMPBITS( s, 3 );
            }
            while( s.index < 19 )
              s.lens[border[s.index++]] = 0;
            s.ltree = new inflate_huft( 19 );
            if( huft_build( s.ltree, s.lens, 0, 19 ) != 0 )
              return bad( s, z, "invalid bit lengths" );
            s.index = 0;
            s.mode = inflate_block_mode.DTREE;
            break;

          case inflate_block_mode.DTREE:
            while( s.index < s.nlen + s.ndist )
            {
              c = huft_decode( s.ltree, s, out n );
              if( c == -1 )
              {
                if( !NEEDBITS( s, z, ref r, s.bitk + 1 ) )
                  return inflate_flush( s, z, r );
                continue;
              }
              if( c == -2 )
                return bad( s, z, "invalid bit lengths" );
              if( c < 16 )
              {
                DUMPBITS( s, n );
                s.lens[s.index++] = (short) c;
                continue;
              }
              // 16: copy the previous length 3..6 times; 17: 3..10 zeros; 18: 11..138 zeros
              e = ( c == 16 ) ? 2 : ( ( c == 17 ) ? 3 : 7 );
              if( !NEEDBITS( s, z, ref r, n + e ) )
                return inflate_flush( s, z, r );
              DUMPBITS( s, n );
              int repeat = BITS( s, e ) + ( ( c == 18 ) ? 11 : 3 );
              DUMPBITS( s, e );
              if( s.index + repeat > s.nlen + s.ndist || ( c == 16 && s.index == 0 ) )
                return bad( s, z, "invalid bit lengths" );
              short len = ( c == 16 ) ? s.lens[s.index - 1] : (short) 0;
              while( repeat-- != 0 )
                s.lens[s.index++] = len;
            }
            s.ltree = new inflate_huft( s.nlen );
            s.dtree = new inflate_huft( s.ndist );
            // an incomplete code is only allowed when it is a single code of one bit
            if( s.lens[256] == 0 || !huft_complete( s.ltree, s.lens, 0, s.nlen ) || !huft_complete( s.dtree, s.lens, s.nlen, s.ndist ) )
              return bad( s, z, "invalid bit lengths" );
            s.mode = inflate_block_mode.CODES;
            break;

          case inflate_block_mode.CODES:
            if( !NEEDOUT( s, z, ref r ) )
              return r;
            c = huft_decode( s.ltree, s, out n );
            if( c == -1 )
            {
              if( !NEEDBITS( s, z, ref r, s.bitk + 1 ) )
                return inflate_flush( s, z, r );
              break;
            }
            if( c == -2 || c > 285 )
              return bad( s, z, "invalid literal/length code" );
            if( c < 256 )
            {
              DUMPBITS( s, n );
              s.window[s.write] = (byte) c;
              WROTE( s, 1 );
              break;
            }
            if( c == 256 )
            {
              DUMPBITS( s, n );
              s.mode = end_of_block( s );
              break;
            }
            c -= 257;
            e = ( deflate64 && c == 28 ) ? 16 : cplext[c];
            if( !NEEDBITS( s, z, ref r, n + e ) )
              return inflate_flush( s, z, r );
            DUMPBITS( s, n );
            s.left = (uint) ( ( ( deflate64 && c == 28 ) ? 3 : cplens[c] ) + BITS( s, e ) );
            DUMPBITS( s, e );
            s.mode = inflate_block_mode.DIST;
            break;

          case inflate_block_mode.DIST:
            c = huft_decode( s.dtree, s, out n );
            if( c == -1 )
            {
              if( !NEEDBITS( s, z, ref r, s.bitk + 1 ) )
                return inflate_flush( s, z, r );
              break;
            }
            if( c == -2 || c >= ( deflate64 ? 32 : 30 ) )
              return bad( s, z, "invalid distance code" );
            if( !NEEDBITS( s, z, ref r, n + cpdext[c] ) )
              return inflate_flush( s, z, r );
            DUMPBITS( s, n );
            s.dist = (uint) ( cpdist[c] + BITS( s, cpdext[c] ) );
            DUMPBITS( s, cpdext[c] );
            if( s.dist > s.whave )
              return bad( s, z, "invalid distance too far back" );
            s.mode = inflate_block_mode.COPY;
            break;

          case inflate_block_mode.COPY:
            while( s.left != 0 )
            {
              if( !NEEDOUT( s, z, ref r ) )
                return r;
              s.window[s.write] = s.window[( s.write + wsize - s.dist ) % wsize];
              WROTE( s, 1 );
              s.left--;
            }
            s.mode = inflate_block_mode.CODES;
            break;

          case inflate_block_mode.DRY:
            r = inflate_flush( s, z, r );
            if( s.pending != 0 )
              return r;
            s.mode = inflate_block_mode.DONE;
            return ReturnCode.Z_STREAM_END;

          case inflate_block_mode.DONE:
            return ReturnCode.Z_STREAM_END;

          case inflate_block_mode.BAD:
            return ReturnCode.Z_DATA_ERROR;

          default:
            return ReturnCode.Z_STREAM_ERROR;
        }
      }
    }

    /// <summary>
    /// The lengths of the fixed Huffman codes: 288 literal/length codes, or 32 distance codes of 5 bits.
    /// </summary>
    internal static short[] fixed_lens( bool literals )
    {
      short[] lens = new short[literals ? 288 : 32];
      for( int i = 0; i < lens.Length; i++ )
        lens[i] = (short) ( !literals ? 5 : ( i < 144 ? 8 : ( i < 256 ? 9 : ( i < 280 ? 7 : 8 ) ) ) );
      return lens;
    }

    private static inflate_huft fixed_tree( bool literals )
    {
      short[] lens = fixed_lens( literals );
      inflate_huft h = new inflate_huft( lens.Length );
      huft_build( h, lens, 0, lens.Length );
      return h;
    }

    /// <summary>
    /// Builds the code from n lengths starting at off. Returns 0 for a complete code (or one with
    /// no codes at all), a negative number when it is over-subscribed, else the codes left unused.
    /// </summary>
    private static int huft_build( inflate_huft h, short[] lens, int off, int n )
    {
      short[] offs = new short[MAXBITS + 2];
      Array.Clear( h.count, 0, MAXBITS + 1 );
      for( int i = 0; i < n; i++ )
        h.count[lens[off + i]]++;
      if( h.count[0] == n )
        return 0;
      int left = 1;
      for( int len = 1; len <= MAXBITS; len++ )
      {
        left = ( left << 1 ) - h.count[len];
        if( left < 0 )
          return left;
        offs[len + 1] = (short) ( offs[len] + h.count[len] );
      }
      for( int i = 0; i < n; i++ )
        if( lens[off + i] != 0 )
          h.symbol[offs[lens[off + i]]++] = (short) i;
      return left;
    }

    private static bool huft_complete( inflate_huft h, short[] lens, int off, int n )
    {
      int left = huft_build( h, lens, off, n );
      return left == 0 || ( left > 0 && n == h.count[0] + h.count[1] );
    }

    /// <summary>
    /// Decodes one symbol from the bit buffer without consuming it, and gives its length in n.
    /// Returns -1 when the buffer holds too few bits, -2 for a code that is not in the tree.
    /// </summary>
    private static int huft_decode( inflate_huft h, inflate_blocks_state s, out int n )
    {
      ulong b = s.bitb;
      int code = 0, first = 0, index = 0;
      for( n = 1; n <= MAXBITS; n++ )
      {
        if( n > s.bitk )
          return -1;
        code |= (int) ( b & 1 );
        b >>= 1;
        int count = h.count[n];
        if( code - count < first )
          return h.symbol[index + ( code - first )];
        index += count;
        first = ( first + count ) << 1;
        code <<= 1;
      }
      return -2;
    }

    private static inflate_block_mode end_of_block( inflate_blocks_state s )
    {
      return s.last ? inflate_block_mode.DRY : inflate_block_mode.TYPE;
    }

    private static ReturnCode bad( inflate_blocks_state s, z_stream_s z, string msg )
    {
      s.mode = inflate_block_mode.BAD;
      z.msg = msg;
      return ReturnCode.Z_DATA_ERROR;
    }

    /// <summary>
    /// Takes input bytes until the buffer holds n bits; false when the input runs out first.
    /// </summary>
    private static bool NEEDBITS( inflate_blocks_state s, z_stream_s z, ref ReturnCode r, int n )
    {
      while( s.bitk < n )
      {
        if( z.avail_in == 0 )
          return false;
        r = ReturnCode.Z_OK;
        s.bitb |= (ulong) XInflate.NEXTBYTE( z ) << s.bitk;
        s.bitk += 8;
      }
      return true;
    }

    private static int BITS( inflate_blocks_state s, int n )
    {
      return (int) ( s.bitb & ( ( 1UL << n ) - 1 ) );
    }

    private static void DUMPBITS( inflate_blocks_state s, int n )
    {
      s.bitb >>= n;
      s.bitk -= n;
    }

    /// <summary>
    /// Makes room for one byte in the window, handing out what it holds when it is full.
    /// </summary>
    private static bool NEEDOUT( inflate_blocks_state s, z_stream_s z, ref ReturnCode r )
    {
      if( s.pending == s.window.Length )
        r = inflate_flush( s, z, r );
      return s.pending < s.window.Length;
    }

    private static void WROTE( inflate_blocks_state s, uint n )
    {
      s.write = ( s.write + n ) % (uint) s.window.Length;
      s.pending += n;
      s.whave = Math.Min( s.whave + n, (uint) s.window.Length );
    }

    /// <summary>
    /// Copies as much as possible from the window to the output area, updating the check.
    /// </summary>
    private static ReturnCode inflate_flush( inflate_blocks_state s, z_stream_s z, ReturnCode r )
    {
      uint wsize = (uint) s.window.Length;
      while( s.pending != 0 && z.avail_out != 0 )
      {
        uint start = ( s.write + wsize - s.pending ) % wsize;
        uint n = Math.Min( Math.Min( s.pending, z.avail_out ), wsize - start );
        Array.Copy( s.window, start, z.next_out, z.next_out_index, n );
        if( s.checkfn )
          z.adler = s.check = XZLib.Adler32( s.check, s.window, start, n );
        z.next_out_index += n;
        z.avail_out -= n;
        z.total_out += n;
        s.pending -= n;
        if( r == ReturnCode.Z_BUF_ERROR )
          r = ReturnCode.Z_OK;
      }
      return r;
    }
  }
}
