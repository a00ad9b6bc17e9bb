/*
 * Checks the XZLib inflater and deflater by driving them through z_stream_s records, whose
 * buffers, indexes and counts the helpers refill between calls. Inflate and Deflate loop over
 * fixed-size chunks until the stream ends, so tests can force one-byte steps, and both fail the
 * test on any unexpected return code. Fixed streams from a standard zlib and a Deflate64 block
 * check decoding, and generated text checks round trips. System.IO.Compression.DeflateStream
 * cross-checks the output once the two-byte header and four-byte trailer are cut off. Other tests
 * cover flushes, parameter changes, resets, bad input and Adler-32.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xceed.Compression.CompressionEngine.Managed;
using Xunit;

public class CompressionTests
{
  // Made by a standard zlib: a dynamic Huffman block, and a stored block.
  static readonly byte[] s_Dynamic = { 0x78, 0xDA, 0x15, 0xC7, 0x41, 0x0D, 0x00, 0x30, 0x10, 0x84, 0x40, 0x6D, 0x1B, 0x1E, 0x18, 0xC0, 0xBF, 0x96, 0x5E, 0x79, 0x4C, 0x02, 0xD8, 0x96, 0x50, 0x71, 0x6E, 0xCC, 0xD9, 0x0F, 0xEF, 0xCE, 0xEC, 0x01, 0xE8, 0xC0, 0x0B, 0x73 };
  static readonly byte[] s_Stored = { 0x78, 0x01, 0x01, 0x0C, 0x00, 0xF3, 0xFF, 0x73, 0x74, 0x6F, 0x72, 0x65, 0x64, 0x20, 0x62, 0x79, 0x74, 0x65, 0x73, 0x1F, 0xCF, 0x04, 0xD9 };
  // Raw Deflate64 fixed block: "bca", a match of 40000 at distance 1 (length code 285 with 16
  // extra bits), then a match of 3 at distance 40003 (distance code 30).
  static readonly byte[] s_Deflate64 = { 0x4B, 0x4A, 0x4E, 0x1C, 0xED, 0xE1, 0x04, 0xC0, 0x27, 0xC4, 0x01, 0x00 };
  /// <summary>
  /// Shared 100000-byte input for the deflate tests; it is built once and compared byte for byte
  /// after each round trip.
  /// </summary>
  static readonly byte[] s_Text = MakeText(100000);

  /// <summary>
  /// Builds ASCII text of exactly length bytes from a fixed word list picked by a linear
  /// congruential sequence, so every run gets the same repetitive, well-compressible input.
  /// </summary>
  static byte[] MakeText(int length)
  {
    string[] words = { "chart ", "axis ", "legend ", "series ", "label ", "wall ", "42 ", "\n" };
    StringBuilder text = new StringBuilder();
    // The uint seed wraps modulo 2^32 in C#'s default unchecked arithmetic, and bits 16 and up
    // pick the word: seed 7 shifts to 0 and picks "chart ", and the next seed 3429651764 shifts to
    // 52332, whose remainder 4 picks "label ".
    for (uint seed = 7; text.Length < length; seed = seed * 1103515245 + 12345)
      text.Append(words[(seed >> 16) % 8]);
    // The builder can run past length by up to one word, so the text is cut back to exactly length
    // characters.
    return Encoding.ASCII.GetBytes(text.ToString(0, length));
  }

  // Inflates data, giving the inflater at most chunk bytes of input and of output per call.
  static byte[] Inflate(byte[] data, int windowBits = 15, int method = 8, int chunk = 1 << 20)
  {
    // windowBits and method go straight to InflateInit2; negative windowBits select a raw stream
    // with no zlib header or trailer, as the tests with -15 and -16 rely on.
    z_stream_s z = new z_stream_s();
    Assert.Equal(ReturnCode.Z_OK, XZLib.InflateInit2(ref z, method, windowBits));
    z.next_in = data;
    MemoryStream output = new MemoryStream();
    byte[] buffer = new byte[chunk];
    ReturnCode r;
    do
    {
      // The inflater advances next_in_index, so the remaining input is the array length less that
      // index, capped at chunk; with chunk 1 the inflater must keep its state across every single
      // byte.
      z.avail_in = (uint)Math.Min(chunk, data.Length - (int)z.next_in_index);
      // Each call gets the whole buffer again from index 0, so next_out_index afterwards counts
      // only the bytes produced by that call.
      z.next_out = buffer;
      z.next_out_index = 0;
      z.avail_out = (uint)chunk;
      r = XZLib.Inflate(ref z, FlushValue.Z_NO_FLUSH);
      output.Write(buffer, 0, (int)z.next_out_index);
    } while (r == ReturnCode.Z_OK);
    // Any code but Z_OK or Z_STREAM_END ends the loop; the message joins the code and z.msg with a
    // space, which is the exact text InflateRejectsBadStreams compares.
    if (r != ReturnCode.Z_STREAM_END)
      throw new InvalidDataException(r + " " + z.msg);
    // total_out counts across all calls, so it must equal everything collected in the
    // MemoryStream.
    Assert.Equal((ulong)output.Length, z.total_out);
    return output.ToArray();
  }

  /// <summary>
  /// Passes method 8 and memLevel 8 to DeflateInit2, leaving level, windowBits and strategy to the
  /// caller.
  /// </summary>
  static z_stream_s NewDeflater(int level, int windowBits = 15, CompressionStrategy strategy = CompressionStrategy.Z_DEFAULT_STRATEGY)
  {
    z_stream_s z = new z_stream_s();
    Assert.Equal(ReturnCode.Z_OK, XZLib.DeflateInit2(z, level, 8, windowBits, 8, strategy));
    return z;
  }

  // Gives the deflater data, then calls it with flush until it ends, at most chunk bytes out per call.
  static byte[] Deflate(z_stream_s z, byte[] data, FlushValue flush, int chunk = 1 << 20)
  {
    // The stream is pointed at the start of data, so one deflater can be fed several arrays in
    // turn, as the sync-flush and params tests do.
    z.next_in = data;
    z.next_in_index = 0;
    z.avail_in = (uint)data.Length;
    MemoryStream output = new MemoryStream();
    byte[] buffer = new byte[chunk];
    ReturnCode r;
    do
    {
      z.next_out = buffer;
      z.next_out_index = 0;
      z.avail_out = (uint)chunk;
      r = XZLib.Deflate(z, flush);
      output.Write(buffer, 0, (int)z.next_out_index);
    } while (r == ReturnCode.Z_OK && (z.avail_out == 0 || z.avail_in != 0));
    // Z_FINISH must end with Z_STREAM_END, while Z_NO_FLUSH and Z_SYNC_FLUSH must leave the stream
    // open with Z_OK.
    Assert.Equal(flush == FlushValue.Z_FINISH ? ReturnCode.Z_STREAM_END : ReturnCode.Z_OK, r);
    return output.ToArray();
  }

  static string Ascii(byte[] data)
  {
    return Encoding.ASCII.GetString(data);
  }

  [Fact]
  public void InflatesStandardStreamsByteByByte()
  {
    // chunk 1 feeds one input byte and allows one output byte per call, exercising every point
    // where the inflater can stop and resume.
    Assert.Equal("CCGTAATGCCTTTCCCTAACAGAGTTTTTCGAACTCGTGT", Ascii(Inflate(s_Dynamic, chunk: 1)));
    Assert.Equal("stored bytes", Ascii(Inflate(s_Stored, chunk: 1)));
    // s_Stored is 23 bytes; skipping the two-byte zlib header and the four-byte Adler-32 trailer
    // leaves 17 bytes of raw deflate data, which windowBits -15 inflates without the wrapper.
    Assert.Equal("stored bytes", Ascii(Inflate(new ArraySegment<byte>(s_Stored, 2, 17).ToArray(), -15)));
  }

  [Fact]
  public void InflatesDeflate64WithItsLongLengthsAndFarDistances()
  {
    // Deflate64 needs method 9 and windowBits -16; 1000-byte chunks split the 40006-byte result
    // over many calls, so the 40000-byte match is copied across output buffer boundaries.
    string text = Ascii(Inflate(s_Deflate64, -16, 9, 1000));
    Assert.Equal("bca" + new string('a', 40000) + "bca", text);
    // Plain deflate has no distance code 30, so the same bytes read as method 8 with a 32K window
    // fail with Z_DATA_ERROR.
    Assert.StartsWith("Z_DATA_ERROR", Assert.Throws<InvalidDataException>(() => Inflate(s_Deflate64, -15)).Message);
  }

  /// <summary>
  /// Each stream holds just enough bytes to reach its bad field, and the expected text is the
  /// return code and z.msg as joined by Inflate; in the windowBits 9 row the header asks for a
  /// larger window than the caller allows.
  /// </summary>
  [Theory]
  [InlineData(new byte[] { 0x7A, 0x9C }, 15, "Z_DATA_ERROR unknown compression method")]
  [InlineData(new byte[] { 0x78, 0x9D }, 15, "Z_DATA_ERROR incorrect header check")]
  [InlineData(new byte[] { 0x78, 0x9C }, 9, "Z_DATA_ERROR invalid window size")]
  [InlineData(new byte[] { 0x78, 0x9C, 0x07 }, 15, "Z_DATA_ERROR invalid block type")]
  [InlineData(new byte[] { 0x78, 0x9C, 0x01, 0x01, 0x00, 0xFF, 0xFF }, 15, "Z_DATA_ERROR invalid stored block lengths")]
  [InlineData(new byte[] { 0x4B, 0x04, 0x42, 0x00 }, -15, "Z_DATA_ERROR invalid distance too far back")]
  [InlineData(new byte[] { 0x78, 0x01, 0x01, 0x00, 0x00, 0xFF, 0xFF, 0x00, 0x00, 0x00, 0x02 }, 15, "Z_DATA_ERROR incorrect data check")]
  public void InflateRejectsBadStreams(byte[] data, int windowBits, string error)
  {
    Assert.Equal(error, Assert.Throws<InvalidDataException>(() => Inflate(data, windowBits)).Message);
  }

  [Fact]
  public void InflateAsksForThePresetDictionary()
  {
    // The header here asks for a preset dictionary, so inflate stops with Z_NEED_DICT and puts the
    // dictionary's Adler-32, read from the next four bytes, into z.adler; calling again without
    // supplying one gives Z_STREAM_ERROR.
    z_stream_s z = new z_stream_s();
    XZLib.InflateInit(ref z);
    z.next_in = new byte[] { 0x78, 0xBB, 0x12, 0x34, 0x56, 0x78, 0x00 };
    z.avail_in = 7;
    Assert.Equal(ReturnCode.Z_NEED_DICT, XZLib.Inflate(ref z, FlushValue.Z_NO_FLUSH));
    Assert.Equal(0x12345678u, z.adler);
    Assert.Equal(ReturnCode.Z_STREAM_ERROR, XZLib.Inflate(ref z, FlushValue.Z_NO_FLUSH));
  }

  [Fact]
  public void CompressesAtEachLevelForAnyInflater()
  {
    // Levels 0, 1 and 9 over the same input give stored, fast and best output.
    byte[] stored = Deflate(NewDeflater(0), s_Text, FlushValue.Z_FINISH);
    byte[] fast = Deflate(NewDeflater(1), s_Text, FlushValue.Z_FINISH);
    byte[] best = Deflate(NewDeflater(9), s_Text, FlushValue.Z_FINISH);
    // Stored blocks add overhead, so level 0 output exceeds the input, while the repetitive text
    // falls below a third of its size at level 1 and lower still at level 9.
    Assert.True(stored.Length > s_Text.Length && best.Length < fast.Length && fast.Length < s_Text.Length / 3);
    foreach (byte[] compressed in new[] { stored, fast, best })
    {
      Assert.Equal(s_Text, Inflate(compressed));
      // DeflateStream reads raw deflate, so the two header bytes and the four Adler-32 bytes are
      // cut off before it decodes.
      DeflateStream standard = new DeflateStream(new MemoryStream(compressed, 2, compressed.Length - 6), CompressionMode.Decompress);
      MemoryStream output = new MemoryStream();
      standard.CopyTo(output);
      Assert.Equal(s_Text, output.ToArray());
    }
    // The second header byte depends on the level; 0x01 and 0xDA are what a standard zlib writes
    // for levels 0 and 9.
    Assert.Equal(new byte[] { 0x78, 0x01 }, new[] { stored[0], stored[1] });
    Assert.Equal(0xDA, best[1]);
  }

  [Fact]
  public void SyncFlushOutputInflatesToEverythingSoFar()
  {
    z_stream_s z = NewDeflater(6);
    // Z_SYNC_FLUSH ends the output on a byte boundary with an empty stored block, whose length
    // bytes 00 00 FF FF close the flushed data.
    byte[] first = Deflate(z, new ArraySegment<byte>(s_Text, 0, 5000).ToArray(), FlushValue.Z_SYNC_FLUSH);
    Assert.Equal(new byte[] { 0, 0, 0xFF, 0xFF }, new ArraySegment<byte>(first, first.Length - 4, 4).ToArray());
    z_stream_s inflater = new z_stream_s();
    XZLib.InflateInit(ref inflater);
    inflater.next_in = first;
    inflater.avail_in = (uint)first.Length;
    inflater.next_out = new byte[6000];
    inflater.avail_out = 6000;
    // The flushed prefix alone decodes to all 5000 bytes fed so far, and the result is Z_OK
    // because the stream has not ended.
    Assert.Equal(ReturnCode.Z_OK, XZLib.Inflate(ref inflater, FlushValue.Z_SYNC_FLUSH));
    Assert.Equal(5000ul, inflater.total_out);
    Assert.Equal(DataTypeValue.Z_ASCII, z.data_type);

    // The same deflater continues with the remaining 95000 bytes, so its output decodes only when
    // appended to first.
    byte[] rest = Deflate(z, new ArraySegment<byte>(s_Text, 5000, 95000).ToArray(), FlushValue.Z_FINISH);
    Assert.Equal(s_Text, Inflate(Concat(first, rest)));
    // z.adler accumulates over both calls, so it equals the Adler-32 of the whole 100000 bytes,
    // starting from 1.
    Assert.Equal(XZLib.Adler32(1, s_Text, 0, (uint)s_Text.Length), z.adler);
  }

  static byte[] Concat(byte[] first, byte[] second)
  {
    byte[] both = new byte[first.Length + second.Length];
    first.CopyTo(both, 0);
    second.CopyTo(both, first.Length);
    return both;
  }

  [Fact]
  public void ParamsChangeMidStreamAndResetStartsAnew()
  {
    // At level 0 with Z_NO_FLUSH the deflater may keep head buffered, so first can hold little of
    // it.
    z_stream_s z = NewDeflater(0);
    byte[] head = Encoding.ASCII.GetBytes("plain head plain head ");
    byte[] first = Deflate(z, head, FlushValue.Z_NO_FLUSH);
    // DeflateParams writes out the data buffered under the old settings, so it needs an output
    // buffer first.
    z.next_out = new byte[100];
    z.next_out_index = 0;
    z.avail_out = 100;
    Assert.Equal(ReturnCode.Z_OK, XZLib.DeflateParams(z, 9, CompressionStrategy.Z_FILTERED));
    byte[] flushed = z.next_out.Take((int)z.next_out_index).ToArray();
    // The pending bytes were compressed at level 0, so head appears as plain text in the flushed
    // output.
    Assert.Contains("plain head plain head ", Ascii(flushed));
    byte[] output = Concat(Concat(first, flushed), Deflate(z, s_Text, FlushValue.Z_FINISH));
    // Output from both settings joins into one valid stream that inflates to head followed by
    // s_Text.
    Assert.Equal(Concat(head, s_Text), Inflate(output));

    // Reset clears the counters and stream state but keeps level 9 and Z_FILTERED, so it must
    // produce exactly what a fresh deflater with those settings gives for head.
    Assert.Equal(ReturnCode.Z_OK, XZLib.DeflateReset(z));
    Assert.Equal(0ul, z.total_in);
    Assert.Equal(Deflate(NewDeflater(9, 15, CompressionStrategy.Z_FILTERED), head, FlushValue.Z_FINISH), Deflate(z, head, FlushValue.Z_FINISH));
    Assert.Equal(ReturnCode.Z_OK, XZLib.DeflateEnd(z));
    // After DeflateEnd the stream is no longer set up, so ending it a second time is a stream
    // error.
    Assert.Equal(ReturnCode.Z_STREAM_ERROR, XZLib.DeflateEnd(z));
  }

  [Fact]
  public void RawStreamsAndTinyOutputRoundTrip()
  {
    // windowBits -15 writes raw deflate, which must be read back with the same setting.
    byte[] raw = Deflate(NewDeflater(6, -15), s_Text, FlushValue.Z_FINISH);
    Assert.Equal(s_Text, Inflate(raw, -15));
    // One output byte per call must give byte for byte the same stream as one large buffer, so
    // stopping and resuming changes nothing.
    Assert.Equal(Deflate(NewDeflater(6), s_Text, FlushValue.Z_FINISH), Deflate(NewDeflater(6), s_Text, FlushValue.Z_FINISH, 1));
    // A windowBits 8 stream with Huffman-only coding still inflates with the default windowBits
    // 15, which accepts smaller windows.
    byte[] huffman = Deflate(NewDeflater(6, 8, CompressionStrategy.Z_HUFFMAN_ONLY), s_Text, FlushValue.Z_FINISH);
    Assert.Equal(s_Text, Inflate(huffman));
  }

  [Fact]
  public void DeflateRules()
  {
    z_stream_s z = new z_stream_s();
    // Each of these calls breaks one argument: level 10, method 9, windowBits 16, memLevel 10.
    Assert.Equal(ReturnCode.Z_STREAM_ERROR, XZLib.DeflateInit2(z, 10, 8, 15, 8, CompressionStrategy.Z_DEFAULT_STRATEGY));
    Assert.Equal(ReturnCode.Z_STREAM_ERROR, XZLib.DeflateInit2(z, 6, 9, 15, 8, CompressionStrategy.Z_DEFAULT_STRATEGY));
    Assert.Equal(ReturnCode.Z_STREAM_ERROR, XZLib.DeflateInit2(z, 6, 8, 16, 8, CompressionStrategy.Z_DEFAULT_STRATEGY));
    Assert.Equal(ReturnCode.Z_STREAM_ERROR, XZLib.DeflateInit2(z, 6, 8, 15, 10, CompressionStrategy.Z_DEFAULT_STRATEGY));
    Assert.Equal(ReturnCode.Z_OK, XZLib.DeflateInit(z, -1));
    z.next_out = new byte[100];
    z.avail_out = 100;
    z.next_in = new byte[0];
    // The first call with no input returns Z_OK, but a second call that can make no progress
    // reports Z_BUF_ERROR, which does not stop Z_FINISH from succeeding.
    Assert.Equal(ReturnCode.Z_OK, XZLib.Deflate(z, FlushValue.Z_NO_FLUSH));
    Assert.Equal(ReturnCode.Z_BUF_ERROR, XZLib.Deflate(z, FlushValue.Z_NO_FLUSH));
    Assert.Equal(ReturnCode.Z_STREAM_END, XZLib.Deflate(z, FlushValue.Z_FINISH));
    // next_out_index is never set here, so the three calls fill the same buffer from index 0, and
    // its first eight bytes are the whole stream: header, an empty final block and the Adler-32 of
    // no data, which is 1.
    Assert.Equal(new byte[] { 0x78, 0x9C, 0x03, 0x00, 0x00, 0x00, 0x00, 0x01 }, new ArraySegment<byte>(z.next_out, 0, 8).ToArray());
  }

  [Fact]
  public void Adler32OfAKnownInput()
  {
    // Starts from 1, the Adler-32 initial value, and sums 9 bytes from offset 0.
    Assert.Equal(0x11E60398u, XZLib.Adler32(1, Encoding.ASCII.GetBytes("Wikipedia"), 0, 9));
  }
}
