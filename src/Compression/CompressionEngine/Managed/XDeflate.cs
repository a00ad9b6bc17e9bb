using System;

namespace Xceed.Compression.CompressionEngine.Managed
{
  /// <summary>
  /// Compressor: LZ77 matches found through hash chains, sent with the fixed Huffman codes, or
  /// stored blocks at level 0, in the zlib format (header, deflate blocks, Adler-32 trailer).
  /// </summary>
  internal class XDeflate
  {
    internal enum block_state
    {
      need_more,      // block not completed, need more input or more output
      block_done,     // block flush performed
      finish_started, // finish started, need only more output at next deflate
      finish_done     // finish done, accept no more input or output
    };

    internal class deflate_state : Managed.internal_state
    {
      internal int status;                  // as the stream is being written
      internal int noheader;                // suppress zlib header and adler32; -1 once the trailer is out
      internal int last_flush;              // value of flush param for previous deflate call
      internal int level;                   // compression level (0..9)
      internal CompressionStrategy strategy;

      internal int w_bits;                  // log2 of the window asked for, written in the header
      internal int w_size;                  // half the sliding window (at least 512 bytes)
      internal int w_mask;
      internal int max_dist;                // farthest a match may reach back
      internal byte[] window;               // 2 * w_size bytes: history, then lookahead
      internal int[] prev;                  // previous string of the same hash, by position & w_mask
      internal int[] head;                  // newest string of each hash
      internal int hash_mask;
      internal int hash_shift;

      internal int block_start;             // window position of the current block's first byte
      internal int strstart;                // start of string to insert
      internal int match_start;             // start of matching string
      internal int lookahead;               // number of valid bytes ahead in window

      internal byte[] pending_buf;          // output still pending
      internal int pending_out;             // next pending byte to output
      internal int pending;                 // nb of bytes in the pending buffer

      internal int lit_bufsize;             // size of the match buffer for literals/lengths
      internal byte[] l_buf;                // literal, or match length - MIN_MATCH
      internal ushort[] d_buf;              // match distance, 0 for a literal
      internal int last_lit;                // running index in l_buf and d_buf

      internal uint bi_buf;                 // output bits not yet written, lowest first
      internal int bi_valid;                // number of valid bits in bi_buf
      internal ulong ascii_freq;            // input bytes 7..127
      internal ulong bin_freq;              // other input bytes
    }

    private const int INIT_STATE = 42;
    private const int BUSY_STATE = 113;
    private const int FINISH_STATE = 666;
    private const int MIN_MATCH = 3;
    private const int MAX_MATCH = 258;
    private const int MIN_LOOKAHEAD = MAX_MATCH + MIN_MATCH + 1;
    private const int STORED_BLOCK = 0;
    private const int STATIC_TREES = 1;
    private const int END_BLOCK = 256;
    private const int NIL = 0;

    // How hard each level looks for a match: the longest hash chain searched, and the match
    // length that ends the search.
    private static readonly int[] max_chain = { 0, 4, 8, 32, 16, 32, 128, 256, 1024, 4096 };
    private static readonly int[] nice_length = { 0, 8, 16, 32, 16, 32, 128, 128, 258, 258 };

    // The fixed codes, bit-reversed so they can be sent lowest bit first.
    private static readonly short[] static_llen = InfBlock.fixed_lens( true );
    private static readonly int[] static_lcode = gen_codes( static_llen );
    private static readonly int[] static_dcode = gen_codes( InfBlock.fixed_lens( false ) );

    internal static ReturnCode DeflateInit( z_stream_s z, int level, int method, int windowBits, int memLevel, CompressionStrategy strategy )
    {
      if( z == null )
        return ReturnCode.Z_STREAM_ERROR;
      z.msg = null;
      if( level == -1 )
        level = 6;
      int noheader = 0;
      if( windowBits < 0 )
      {
        // undocumented feature: suppress zlib header
        noheader = 1;
        windowBits = -windowBits;
      }
      if( memLevel < 1 || memLevel > (int) XZLib.Constant.MAX_MEM_LEVEL || method != (int) XZLib.Constant.Z_DEFLATED
        || windowBits < 8 || windowBits > (int) XZLib.Constant.MAX_WBITS || level < 0 || level > 9
        || strategy < CompressionStrategy.Z_DEFAULT_STRATEGY || strategy > CompressionStrategy.Z_HUFFMAN_ONLY )
        return ReturnCode.Z_STREAM_ERROR;

      deflate_state s = new deflate_state();
      s.noheader = noheader;
      s.w_bits = windowBits;
      s.w_size = 1 << Math.Max( windowBits, 9 );
      s.w_mask = s.w_size - 1;
      s.max_dist = Math.Min( s.w_size - MIN_LOOKAHEAD, 1 << windowBits );
      int hash_bits = memLevel + 7;
      s.hash_mask = ( 1 << hash_bits ) - 1;
      s.hash_shift = ( hash_bits + MIN_MATCH - 1 ) / MIN_MATCH;
      s.window = new byte[2 * s.w_size];
      s.prev = new int[s.w_size];
      s.head = new int[1 << hash_bits];
      s.lit_bufsize = 1 << ( memLevel + 6 );
      s.pending_buf = new byte[s.lit_bufsize * 4];
      s.l_buf = new byte[s.lit_bufsize];
      s.d_buf = new ushort[s.lit_bufsize];
      s.level = level;
      s.strategy = strategy;
      z.state = s;
      return deflateReset( z );
    }

    internal static ReturnCode deflateReset( z_stream_s z )
    {
      deflate_state s;
      if( z == null || ( s = z.state as deflate_state ) == null )
        return ReturnCode.Z_STREAM_ERROR;

      z.total_in = z.total_out = 0;
      z.msg = null;
      z.data_type = DataTypeValue.Z_UNKNOWN;
      z.adler = 1;
      s.pending = s.pending_out = 0;
      if( s.noheader < 0 )
        s.noheader = 0; // was set to -1 by deflate(..., Z_FINISH);
      s.status = INIT_STATE;
      s.last_flush = (int) FlushValue.Z_NO_FLUSH;
      s.bi_buf = 0;
      s.bi_valid = s.last_lit = 0;
      s.ascii_freq = s.bin_freq = 0;
      Array.Clear( s.head, 0, s.head.Length );
      s.strstart = s.block_start = s.lookahead = s.match_start = 0;
      return ReturnCode.Z_OK;
    }

    /// <summary>
    /// What was taken so far is compressed with the old settings before the new ones apply.
    /// </summary>
    internal static ReturnCode deflateParams( z_stream_s z, int level, CompressionStrategy strategy )
    {
      deflate_state s;
      if( z == null || ( s = z.state as deflate_state ) == null )
        return ReturnCode.Z_STREAM_ERROR;
      if( level == -1 )
        level = 6;
      if( level < 0 || level > 9 || strategy < CompressionStrategy.Z_DEFAULT_STRATEGY || strategy > CompressionStrategy.Z_HUFFMAN_ONLY )
        return ReturnCode.Z_STREAM_ERROR;

      ReturnCode err = ReturnCode.Z_OK;
      if( ( level != s.level || strategy != s.strategy ) && z.total_in != 0 )
        err = deflate( z, FlushValue.Z_PARTIAL_FLUSH );
      s.level = level;
      s.strategy = strategy;
      return err;
    }

    internal static ReturnCode deflateEnd( z_stream_s z )
    {
      if( z == null || !( z.state is deflate_state ) )
        return ReturnCode.Z_STREAM_ERROR;
      z.state = null;
      return ReturnCode.Z_OK;
    }

    internal static ReturnCode deflate( z_stream_s z, FlushValue flush )
    {
      deflate_state s;
      if( z == null || ( s = z.state as deflate_state ) == null || flush < FlushValue.Z_NO_FLUSH || flush > FlushValue.Z_FINISH )
        return ReturnCode.Z_STREAM_ERROR;
      if( z.next_out == null || ( z.next_in == null && z.avail_in != 0 ) || ( s.status == FINISH_STATE && flush != FlushValue.Z_FINISH ) )
      {
        z.msg = "stream error";
        return ReturnCode.Z_STREAM_ERROR;
      }
      if( z.avail_out == 0 )
      {
        z.msg = "buffer error";
        return ReturnCode.Z_BUF_ERROR;
      }

      int old_flush = s.last_flush;
      s.last_flush = (int) flush;

      // Write the zlib header
      if( s.status == INIT_STATE )
      {
        s.status = BUSY_STATE;
        if( s.noheader == 0 )
        {
          int header = ( (int) XZLib.Constant.Z_DEFLATED + ( ( s.w_bits - 8 ) << 4 ) ) << 8;
          int level_flags = ( s.strategy == CompressionStrategy.Z_HUFFMAN_ONLY || s.level < 2 ) ? 0 : ( s.level < 6 ? 1 : ( s.level == 6 ? 2 : 3 ) );
          header |= level_flags << 6;
          header += 31 - ( header % 31 );
          putShortMSB( s, header );
        }
      }

      // Flush as much pending output as possible
      if( s.pending != 0 )
      {
        flush_pending( z, s );
        if( z.avail_out == 0 )
        {
          // Since avail_out is 0, deflate will be called again with more output space, but
          // possibly with both pending and avail_in equal to zero. Avoid a Z_BUF_ERROR then.
          s.last_flush = -1;
          return ReturnCode.Z_OK;
        }
      }
      // Make sure there is something to do and avoid duplicate consecutive flushes.
      else if( z.avail_in == 0 && (int) flush <= old_flush && flush != FlushValue.Z_FINISH )
      {
        z.msg = "buffer error";
        return ReturnCode.Z_BUF_ERROR;
      }

      // User must not provide more input after the first FINISH:
      if( s.status == FINISH_STATE && z.avail_in != 0 )
      {
        z.msg = "buffer error";
        return ReturnCode.Z_BUF_ERROR;
      }

      // Start a new block or continue the current one.
      if( z.avail_in != 0 || s.lookahead != 0 || ( flush != FlushValue.Z_NO_FLUSH && s.status != FINISH_STATE ) )
      {
        block_state bstate = ( s.level == 0 ) ? deflate_stored( s, z, flush ) : deflate_fast( s, z, flush );
        if( bstate == block_state.finish_started || bstate == block_state.finish_done )
          s.status = FINISH_STATE;
        if( bstate == block_state.need_more || bstate == block_state.finish_started )
        {
          if( z.avail_out == 0 )
            s.last_flush = -1; // avoid BUF_ERROR next call, see above
          return ReturnCode.Z_OK;
        }
        if( bstate == block_state.block_done )
        {
          if( flush == FlushValue.Z_PARTIAL_FLUSH )
            _tr_align( s );
          else
          {
            // FULL_FLUSH or SYNC_FLUSH: an empty stored block ends on a byte boundary
            _tr_stored_block( s, 0, 0, false );
            if( flush == FlushValue.Z_FULL_FLUSH )
              Array.Clear( s.head, 0, s.head.Length ); // forget history
          }
          flush_pending( z, s );
          if( z.avail_out == 0 )
          {
            s.last_flush = -1; // avoid BUF_ERROR at next call, see above
            return ReturnCode.Z_OK;
          }
        }
      }

      if( flush != FlushValue.Z_FINISH )
        return ReturnCode.Z_OK;
      if( s.noheader != 0 )
        return ReturnCode.Z_STREAM_END;

      // Write the zlib trailer (adler32)
      putShortMSB( s, (int) ( z.adler >> 16 ) );
      putShortMSB( s, (int) ( z.adler & 0xffff ) );
      flush_pending( z, s );
      // If avail_out is zero, the application will call deflate again to flush the rest.
      s.noheader = -1; // write the trailer only once!
      return ( s.pending != 0 ) ? ReturnCode.Z_OK : ReturnCode.Z_STREAM_END;
    }

    /// <summary>
    /// Level 0: copies the input as stored blocks, as large as the window allows.
    /// </summary>
    private static block_state deflate_stored( deflate_state s, z_stream_s z, FlushValue flush )
    {
      const int max_block_size = 0xffff;
      while( true )
      {
        // Fill the window as much as possible:
        if( s.lookahead <= 1 )
        {
          fill_window( s, z );
          if( s.lookahead == 0 && flush == FlushValue.Z_NO_FLUSH )
            return block_state.need_more;
          if( s.lookahead == 0 )
            break; // flush the current block
        }
        s.strstart += s.lookahead;
        s.lookahead = 0;

        // Emit a stored block once it reaches the largest length a stored block can hold:
        int max_start = s.block_start + max_block_size;
        if( s.strstart >= max_start )
        {
          s.lookahead = s.strstart - max_start;
          s.strstart = max_start;
          if( FLUSH_BLOCK( s, z, false ) )
            return block_state.need_more;
        }
        // Flush if we may have to slide, otherwise block_start may become negative.
        if( s.strstart - s.block_start >= s.w_size - MIN_LOOKAHEAD && FLUSH_BLOCK( s, z, false ) )
          return block_state.need_more;
      }
      return finish_block( s, z, flush );
    }

    /// <summary>
    /// Levels 1 to 9: takes the longest match at each position, or a literal when there is none.
    /// </summary>
    private static block_state deflate_fast( deflate_state s, z_stream_s z, FlushValue flush )
    {
      while( true )
      {
        // Make sure that we always have enough lookahead, except at the end of the input file.
        if( s.lookahead < MIN_LOOKAHEAD )
        {
          fill_window( s, z );
          if( s.lookahead < MIN_LOOKAHEAD && flush == FlushValue.Z_NO_FLUSH )
            return block_state.need_more;
          if( s.lookahead == 0 )
            break; // flush the current block
        }

        // Insert the string window[strstart .. strstart+2] in the dictionary, and set
        // hash_head to the head of the hash chain:
        int hash_head = NIL;
        int match_length = 0;
        if( s.lookahead >= MIN_MATCH )
          hash_head = insert_string( s, s.strstart );
        if( hash_head != NIL && s.strstart - hash_head <= s.max_dist && s.strategy != CompressionStrategy.Z_HUFFMAN_ONLY )
        {
          match_length = longest_match( s, hash_head );
          if( s.strategy == CompressionStrategy.Z_FILTERED && match_length <= 5 )
            match_length = 0;
        }

        bool bflush;
        if( match_length >= MIN_MATCH )
        {
          bflush = _tr_tally( s, s.strstart - s.match_start, match_length - MIN_MATCH );
          s.lookahead -= match_length;
          // Insert the strings of the match, as far as three bytes of input stand behind them.
          int end = s.strstart + match_length + s.lookahead;
          while( --match_length != 0 )
          {
            s.strstart++;
            if( s.strstart + MIN_MATCH <= end )
              insert_string( s, s.strstart );
          }
          s.strstart++;
        }
        else
        {
          // No match, output a literal byte
          bflush = _tr_tally( s, 0, s.window[s.strstart] );
          s.lookahead--;
          s.strstart++;
        }
        if( bflush && FLUSH_BLOCK( s, z, false ) )
          return block_state.need_more;
      }
      return finish_block( s, z, flush );
    }

    private static block_state finish_block( deflate_state s, z_stream_s z, FlushValue flush )
    {
      bool eof = ( flush == FlushValue.Z_FINISH );
      if( FLUSH_BLOCK( s, z, eof ) )
        return eof ? block_state.finish_started : block_state.need_more;
      return eof ? block_state.finish_done : block_state.block_done;
    }

    /// <summary>
    /// Inserts the string at str into the dictionary and returns the previous head of its chain.
    /// </summary>
    private static int insert_string( deflate_state s, int str )
    {
      int h = ( ( s.window[str] << ( 2 * s.hash_shift ) ) ^ ( s.window[str + 1] << s.hash_shift ) ^ s.window[str + 2] ) & s.hash_mask;
      int match_head = s.prev[str & s.w_mask] = s.head[h];
      s.head[h] = str;
      return match_head;
    }

    /// <summary>
    /// Follows the hash chain from cur_match and returns the longest match length found, with its
    /// start in match_start. The chain is cut after max_chain links or at a nice_length match.
    /// </summary>
    private static int longest_match( deflate_state s, int cur_match )
    {
      int chain_length = max_chain[s.level];
      byte[] w = s.window;
      int scan = s.strstart;
      int best_len = MIN_MATCH - 1;
      int max_len = Math.Min( MAX_MATCH, s.lookahead );
      int nice_match = Math.Min( nice_length[s.level], max_len );
      int limit = ( s.strstart > s.max_dist ) ? s.strstart - s.max_dist : NIL;

      do
      {
        int match = cur_match;
        if( w[match + best_len] != w[scan + best_len] || w[match] != w[scan] )
          continue;
        int len = 1;
        while( len < max_len && w[match + len] == w[scan + len] )
          len++;
        if( len > best_len )
        {
          s.match_start = cur_match;
          best_len = len;
          if( len >= nice_match )
            break;
        }
      } while( ( cur_match = s.prev[cur_match & s.w_mask] ) > limit && --chain_length != 0 );
      return best_len;
    }

    /// <summary>
    /// Reads new input when the lookahead runs short, sliding the upper half of the window down
    /// first when the current position has passed it.
    /// </summary>
    private static void fill_window( deflate_state s, z_stream_s z )
    {
      do
      {
        int more = s.window.Length - s.lookahead - s.strstart;
        if( s.strstart >= s.w_size + ( s.w_size - MIN_LOOKAHEAD ) )
        {
          Array.Copy( s.window, s.w_size, s.window, 0, s.w_size );
          s.match_start -= s.w_size;
          s.strstart -= s.w_size; // we now have strstart >= MAX_DIST
          s.block_start -= s.w_size;
          slide_hash( s, s.head );
          slide_hash( s, s.prev );
          more += s.w_size;
        }
        if( z.avail_in == 0 )
          return;
        s.lookahead += read_buf( z, s, s.strstart + s.lookahead, more );
      } while( s.lookahead < MIN_LOOKAHEAD && z.avail_in != 0 );
    }

    private static void slide_hash( deflate_state s, int[] table )
    {
      for( int n = 0; n < table.Length; n++ )
        table[n] = ( table[n] >= s.w_size ) ? table[n] - s.w_size : NIL;
    }

    /// <summary>
    /// Reads input into the window, updating the Adler-32 of the input and the data type guess.
    /// </summary>
    private static int read_buf( z_stream_s z, deflate_state s, int start, int size )
    {
      int len = (int) Math.Min( z.avail_in, (uint) size );
      if( len == 0 )
        return 0;
      Array.Copy( z.next_in, z.next_in_index, s.window, start, len );
      z.adler = XZLib.Adler32( z.adler, s.window, (uint) start, (uint) len );
      for( int n = start; n < start + len; n++ )
      {
        if( s.window[n] < 7 || s.window[n] > 127 )
          s.bin_freq++;
        else
          s.ascii_freq++;
      }
      z.data_type = ( s.bin_freq > ( s.ascii_freq >> 2 ) ) ? DataTypeValue.Z_BINARY : DataTypeValue.Z_ASCII;
      z.next_in_index += (uint) len;
      z.avail_in -= (uint) len;
      z.total_in += (ulong) len;
      return len;
    }

    /// <summary>
    /// Ends the current block and copies what output fits; true when the output area is full.
    /// </summary>
    private static bool FLUSH_BLOCK( deflate_state s, z_stream_s z, bool eof )
    {
      _tr_flush_block( s, s.strstart - s.block_start, eof );
      s.block_start = s.strstart;
      flush_pending( z, s );
      return z.avail_out == 0;
    }

    /// <summary>
    /// Saves the match info and tallies it; true when the buffer is full and the block must go out.
    /// </summary>
    private static bool _tr_tally( deflate_state s, int dist, int lc )
    {
      s.d_buf[s.last_lit] = (ushort) dist;
      s.l_buf[s.last_lit++] = (byte) lc;
      return s.last_lit == s.lit_bufsize - 1;
    }

    /// <summary>
    /// Sends the current block: stored at level 0, else the tallied symbols with the fixed codes.
    /// </summary>
    private static void _tr_flush_block( deflate_state s, int stored_len, bool eof )
    {
      if( s.level == 0 )
        _tr_stored_block( s, s.block_start, stored_len, eof );
      else
      {
        send_bits( s, ( STATIC_TREES << 1 ) + ( eof ? 1 : 0 ), 3 );
        for( int i = 0; i < s.last_lit; i++ )
        {
          int dist = s.d_buf[i];
          int lc = s.l_buf[i];
          if( dist == 0 )
          {
            send_code( s, lc ); // literal byte
            continue;
          }
          int code = code_of( InfBlock.cplens, 29, lc + MIN_MATCH );
          send_code( s, code + END_BLOCK + 1 );
          send_bits( s, lc + MIN_MATCH - InfBlock.cplens[code], InfBlock.cplext[code] );
          code = code_of( InfBlock.cpdist, 30, dist );
          send_bits( s, static_dcode[code], 5 );
          send_bits( s, dist - InfBlock.cpdist[code], InfBlock.cpdext[code] );
        }
        send_code( s, END_BLOCK );
      }
      s.last_lit = 0;
      if( eof )
        bi_windup( s );
    }

    private static void _tr_stored_block( deflate_state s, int buf, int stored_len, bool eof )
    {
      send_bits( s, ( STORED_BLOCK << 1 ) + ( eof ? 1 : 0 ), 3 );
      bi_windup( s );
      put_short( s, stored_len );
      put_short( s, ~stored_len );
      for( int n = 0; n < stored_len; n++ )
        put_byte( s, s.window[buf + n] );
    }

    /// <summary>
    /// Sends an empty fixed block, so that everything before it can be decoded.
    /// </summary>
    private static void _tr_align( deflate_state s )
    {
      send_bits( s, STATIC_TREES << 1, 3 );
      send_code( s, END_BLOCK );
    }

    /// <summary>
    /// The code whose base is the largest one not above value.
    /// </summary>
    private static int code_of( int[] bases, int n, int value )
    {
      int code = n - 1;
      while( bases[code] > value )
        code--;
      return code;
    }

    private static int[] gen_codes( short[] lens )
    {
      int[] bl_count = new int[16];
      int[] next_code = new int[16];
      int[] codes = new int[lens.Length];
      foreach( short len in lens )
        bl_count[len]++;
      int code = 0;
      for( int bits = 1; bits < 16; bits++ )
        next_code[bits] = code = ( code + bl_count[bits - 1] ) << 1;
      for( int n = 0; n < lens.Length; n++ )
        codes[n] = bi_reverse( next_code[lens[n]]++, lens[n] );
      return codes;
    }

    private static int bi_reverse( int code, int len )
    {
      int res = 0;
      do
      {
        res = ( res << 1 ) | ( code & 1 );
        code >>= 1;
      } while( --len > 0 );
      return res;
    }

    private static void send_code( deflate_state s, int c )
    {
      send_bits( s, static_lcode[c], static_llen[c] );
    }

    private static void send_bits( deflate_state s, int value, int length )
    {
      s.bi_buf |= (uint) value << s.bi_valid;
      s.bi_valid += length;
      while( s.bi_valid >= 8 )
      {
        put_byte( s, (byte) s.bi_buf );
        s.bi_buf >>= 8;
        s.bi_valid -= 8;
      }
    }

    private static void bi_windup( deflate_state s )
    {
      if( s.bi_valid > 0 )
        put_byte( s, (byte) s.bi_buf );
      s.bi_buf = 0;
      s.bi_valid = 0;
    }

    private static void put_byte( deflate_state s, byte c )
    {
      if( s.pending_out + s.pending == s.pending_buf.Length )
        Array.Resize( ref s.pending_buf, s.pending_buf.Length * 2 );
      s.pending_buf[s.pending_out + s.pending++] = c;
    }

    private static void put_short( deflate_state s, int w )
    {
      put_byte( s, (byte) ( w & 0xff ) );
      put_byte( s, (byte) ( ( w >> 8 ) & 0xff ) );
    }

    private static void putShortMSB( deflate_state s, int b )
    {
      put_byte( s, (byte) ( ( b >> 8 ) & 0xff ) );
      put_byte( s, (byte) ( b & 0xff ) );
    }

    /// <summary>
    /// Copies as much pending output as possible to next_out.
    /// </summary>
    private static void flush_pending( z_stream_s z, deflate_state s )
    {
      int len = (int) Math.Min( (uint) s.pending, z.avail_out );
      if( len == 0 )
        return;
      Array.Copy( s.pending_buf, s.pending_out, z.next_out, z.next_out_index, len );
      z.next_out_index += (uint) len;
      z.avail_out -= (uint) len;
      z.total_out += (ulong) len;
      s.pending_out += len;
      s.pending -= len;
      if( s.pending == 0 )
        s.pending_out = 0;
    }
  }
}
