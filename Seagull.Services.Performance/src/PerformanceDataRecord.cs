/*
 * A plain data holder for one counter sample: its occurrence number, value and time stamp.
 */
using System;

namespace Seagull.Services.Performance
{
    public class PerformanceDataRecord
    {
        public ulong Occurrence { get; set; }
        public long Value { get; set; }
        public DateTime TimeStamp { get; set; }
    }
}
