/*
 * Resumable decompressor for the zlib wrapper format. inflate runs a state machine that reads the
 * two-byte header, an optional four-byte dictionary id, hands the compressed body to InfBlock,
 * then reads the four-byte big-endian check value and compares it with the value InfBlock reports.
 * The mode is kept in the stream's state, so when input runs out a call returns and the next call
 * resumes where it stopped. InflateInit must come first and sets up the blocks state; InflateEnd
 * frees it. Method 8 and method 9 are accepted, with windows of up to 16 bits.
 */
namespace Xceed.Compression.CompressionEngine.Managed
{
  internal class XInflate
	{
    /// <summary>
    /// In DICTn and CHECKn the digit is the number of bytes still to read when that mode is
    /// entered.
    /// </summary>
    internal enum inflate_mode
    {
      METHOD = 0,
      FLAG = 1,
      DICT4 = 2,
      DICT3 = 3,
      DICT2 = 4,
      DICT1 = 5,
      DICT0 = 6,
      BLOCKS = 7,
      CHECK4 = 8,
      CHECK3 = 9,
      CHECK2 = 10,
      CHECK1 = 11,
      DONE = 12,
      BAD = 13
    };

    internal class internal_state : Managed.internal_state
    {
      internal inflate_mode mode;
      internal uint method;
      internal uint was;
      /// <summary>
      /// Builds up a multi-byte big-endian value one byte per mode: first the dictionary id, later
      /// the expected check value.
      /// </summary>
      internal uint need;
      internal uint marker;

      internal int compMethod;
      internal int nowrap;
      internal uint wbits;

      internal InfBlock.inflate_blocks_state blocks;
    }

		internal static ReturnCode InflateInit( ref z_stream_s z, int method, int w )
		{
      if( ( method != (int) XZLib.Constant.Z_DEFLATED )
        && ( method != (int) XZLib.Constant.Z_DEFLATED64 ) )
        return ReturnCode.Z_STREAM_ERROR;

			z.msg = null;
			z.state = new internal_state();
      ((internal_state) z.state).blocks = null;

			// handle undocumented nowrap option (no zlib header or check)
			((internal_state) z.state).nowrap = 0;
			// A negative w selects raw mode, with no header or trailer; -15 means a 15-bit window
			// with nowrap set.
			if( w < 0 )
			{
				w = - w;
				((internal_state) z.state).nowrap = 1;
			}

			// set window size
			if( w < 8 || w > (int) XZLib.Constant.MAX_WBITS64 )
			{
				InflateEnd( ref z );
				return ReturnCode.Z_STREAM_ERROR;
			}

			((internal_state) z.state).compMethod = method;
      ((internal_state) z.state).wbits = (uint) w;

			// create the blocks state
			if( ( ((internal_state) z.state).blocks = InfBlock.inflate_blocks_new( ref z, ((internal_state) z.state).nowrap == 0, (uint) (1<<w) ) ) == null)
			{
				InflateEnd( ref z );
				return ReturnCode.Z_MEM_ERROR;
			}

			// reset state
      InflateReset(ref z);
			return ReturnCode.Z_OK;
		}

		internal static ReturnCode InflateReset( ref z_stream_s z )
		{
			if( (z == null) || (z.state == null) )
				return ReturnCode.Z_STREAM_ERROR;

      z.total_in = z.total_out = 0;
			z.msg = null;
      ((internal_state) z.state).mode = ( ( ((internal_state) z.state).nowrap != 0 ) ? inflate_mode.BLOCKS : inflate_mode.METHOD );

			uint checkForReset = 0;
			// The check value produced by this reset is not needed and is discarded.
			InfBlock.inflate_blocks_reset( ((internal_state) z.state).blocks, ref z, ref checkForReset );
			return ReturnCode.Z_OK;
		}

		internal static ReturnCode InflateEnd( ref z_stream_s z )
		{
      if( ( z == null ) || ( z.state == null ) )
      {
        return ReturnCode.Z_STREAM_ERROR;
      }

			if( ((internal_state) z.state).blocks != null )
			{
				InfBlock.inflate_blocks_free( ref ((internal_state) z.state).blocks, ref z );
      }

			z.state = null;
			return ReturnCode.Z_OK;
		}

    internal static ReturnCode inflate(ref z_stream_s z, FlushValue f)
    {
      internal_state state = null;

      if (((z == null) || (z.state == null)) || (z.next_in == null))
      {
        return ReturnCode.Z_STREAM_ERROR;
      }

      state = ((internal_state)z.state);
      // From here on, f is the code a state returns after consuming input: Z_BUF_ERROR for
      // Z_FINISH, otherwise Z_OK.
      f = ((FlushValue)((f == FlushValue.Z_FINISH) ? ReturnCode.Z_BUF_ERROR : ReturnCode.Z_OK));

      // Starts as Z_BUF_ERROR, so a call that consumes no input reports no progress; each byte
      // read changes r to f.
      ReturnCode r = ReturnCode.Z_BUF_ERROR;
      while (true)
      {
        switch (state.mode)
        {
          case inflate_mode.METHOD:

            // Returning here leaves the mode unchanged, so the next call with more input resumes
            // in this state.
            if (z.avail_in == 0)
              return r;

            r = (ReturnCode)f;
            state.method = NEXTBYTE(z);
            // The low nibble of the first header byte is the method; for the common first byte
            // 0x78 it is 8, and the high nibble 7 means a 15-bit window.
            byte compMethod = (byte)(state.method & 0xf);
            if ((compMethod != (int)XZLib.Constant.Z_DEFLATED) && (compMethod != (int)XZLib.Constant.Z_DEFLATED64))
            {
              state.mode = inflate_mode.BAD;
              z.msg = "unknown compression method";
              state.marker = 5;
              break;
            }

            state.compMethod = compMethod;

            // Rejects a stream whose header asks for a larger window than the one set up at init.
            if ((state.method >> 4) + 8 > state.wbits )
            {
              state.mode = inflate_mode.BAD;
              z.msg = "invalid window size";
              state.marker = 5;
              break;
            }

            state.mode = inflate_mode.FLAG;
            break;

          case inflate_mode.FLAG:
            if (z.avail_in == 0)
              return r;

            r = (ReturnCode)f;
            uint b = NEXTBYTE(z);
            // The two header bytes read as one big-endian number must be a multiple of 31; 0x78
            // 0x9C gives 30876 = 31 × 996.
            if ((((state.method << 8) + b) % 31) != 0)
            {
              state.mode = inflate_mode.BAD;
              z.msg = "incorrect header check";
              state.marker = 5;
              break;
            }

            if ((b & (int)XZLib.Constant.PRESET_DICT) == 0)
            {
              state.mode = inflate_mode.BLOCKS;
              break;
            }

            state.mode = inflate_mode.DICT4;
            break;

          case inflate_mode.DICT4:
            if (z.avail_in == 0)
              return r;
            r = (ReturnCode)f;
            state.need = ((uint)NEXTBYTE(z) << 24);
            state.mode = inflate_mode.DICT3;
            break;

          case inflate_mode.DICT3:
            if (z.avail_in == 0)
              return r;
            r = (ReturnCode)f;
            state.need += ((uint)NEXTBYTE(z) << 16);
            state.mode = inflate_mode.DICT2;
            break;

          case inflate_mode.DICT2:
            if (z.avail_in == 0)
              return r;
            r = (ReturnCode)f;
            state.need += ((uint)NEXTBYTE(z) << 8);
            state.mode = inflate_mode.DICT1;
            break;

          case inflate_mode.DICT1:
            if (z.avail_in == 0)
              return r;
            r = (ReturnCode)f;
            state.need += NEXTBYTE(z);
            // The dictionary id is handed back in z.adler together with Z_NEED_DICT.
            z.adler = state.need;
            state.mode = inflate_mode.DICT0;
            return ReturnCode.Z_NEED_DICT;

          case inflate_mode.DICT0:
            // Calling inflate again in this mode always fails the stream.
            state.mode = inflate_mode.BAD;
            z.msg = "need dictionary";
            state.marker = 0;
            return ReturnCode.Z_STREAM_ERROR;

          case inflate_mode.BLOCKS:
            r = InfBlock.inflate_blocks(ref state.blocks, ref z, r);
            // BAD is handled on the next loop pass, which returns Z_DATA_ERROR.
            if (r == ReturnCode.Z_DATA_ERROR)
            {
              state.mode = inflate_mode.BAD;
              state.marker = 0;
              break;
            }

            // A Z_OK result from the blocks is replaced by f.
            if (r == ReturnCode.Z_OK)
              r = (ReturnCode)f;

            // Any result other than the end of the compressed data goes back to the caller.
            if (r != ReturnCode.Z_STREAM_END)
              return r;

            r = (ReturnCode)f;
            // Fills state.was with the value that CHECK1 compares against the trailer.
            InfBlock.inflate_blocks_reset(state.blocks, ref z, ref state.was);

            if (state.nowrap != 0)
            {
              state.mode = inflate_mode.DONE;
              break;
            }

            state.mode = inflate_mode.CHECK4;
            break;

          // The trailer is four bytes, read big-endian.
          case inflate_mode.CHECK4:
            if (z.avail_in == 0)
              return r;
            r = (ReturnCode)f;
            state.need = ((uint)NEXTBYTE(z) << 24);
            state.mode = inflate_mode.CHECK3;
            break;

          case inflate_mode.CHECK3:
            if (z.avail_in == 0)
              return r;
            r = (ReturnCode)f;
            state.need += ((uint)NEXTBYTE(z) << 16);
            state.mode = inflate_mode.CHECK2;
            break;

          case inflate_mode.CHECK2:
            if (z.avail_in == 0)
              return r;
            r = (ReturnCode)f;
            state.need += ((uint)NEXTBYTE(z) << 8);

            state.mode = inflate_mode.CHECK1;
            break;

          case inflate_mode.CHECK1:
            if (z.avail_in == 0)
              return r;
            r = (ReturnCode)f;
            state.need += NEXTBYTE(z);

            if (state.was != state.need)
            {
              state.mode = inflate_mode.BAD;
              z.msg = "incorrect data check";
              state.marker = 5;
              break;
            }

            state.mode = inflate_mode.DONE;
            break;

          case inflate_mode.DONE:
            // Once finished, later calls keep returning Z_STREAM_END, and BAD keeps returning
            // Z_DATA_ERROR.
            return ReturnCode.Z_STREAM_END;

          case inflate_mode.BAD:
            return ReturnCode.Z_DATA_ERROR;

          default:
            return ReturnCode.Z_STREAM_ERROR;
        }
      }
    }

    /// <summary>
    /// No bounds check is done, so callers test avail_in before calling; the counters move
    /// together, one byte at a time.
    /// </summary>
    internal static byte NEXTBYTE(z_stream_s z)
    {
      z.avail_in--;
      z.total_in++;
      return z.next_in[z.next_in_index++];
    }
  }
}
