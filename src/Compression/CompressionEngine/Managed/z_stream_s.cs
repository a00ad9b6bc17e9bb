/*
 * Per-stream record passed to the deflate and inflate code: input and output arrays with index and
 * remaining counts, running totals, error message, codec state and check value.
 */
using System;

namespace Xceed.Compression.CompressionEngine.Managed
{
  internal class z_stream_s
	{
		internal byte[] next_in;
		internal uint next_in_index;
		internal uint avail_in;
		internal ulong total_in;
		internal byte[] next_out;
		internal uint next_out_index;            
		internal uint avail_out;
		internal ulong    total_out;            
		internal String   msg;              
		internal internal_state     state;

		internal DataTypeValue data_type;

    internal uint adler;
	}
}
