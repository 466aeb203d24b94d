/*
 * Settable holder for tracker counters and durations with no behaviour of its own; callers fill
 * and read its properties directly.
 */
using System;

namespace DalroTec
{
	public class EnterpriseTrackerStats
	{
		public TimeSpan RunTime { get; set; }
		public int Count { get; set; }
		public int LifetimeBleConnectionCount { get; set; }
		public TimeSpan TimeSpentConnected { get; set; }
		public int LifetimeBleConnectionTimeoutCount { get; set; }
		public TimeSpan LifetimeRemainAwakeTime { get; set; }
		public int LifetimeBleOtaCount { get; set; }
		public int LifetimeNvSaveCount { get; set; }
	}
}
