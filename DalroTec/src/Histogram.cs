/*
 * Holds histogram buckets with a shared unit and prints them one bucket per line.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalroTec
{
	public class Histogram
	{
		public string Unit { get; set; }

		public IList<HistogramBucket> Buckets { get; } = new List<HistogramBucket>();

		public override string ToString()
		{
			// Minimum, maximum and count are right-aligned to widths 7, 6 and 10; no buckets gives
			// an empty string.
			return string.Join("\n", Buckets.Select(b => $"[{b.Minimum,7} - {b.Maximum,6} {Unit}]: {b.Count,10}"));
		}
	}

	public class HistogramBucket
	{
		public Double Minimum { get; set; }
		public Double Maximum { get; set; }
		public Double Count { get; set; }
	}
}
