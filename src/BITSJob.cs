using System;
using Microsoft.Msdn.Samples.BITS;

namespace BriroLin.BITS
{
    /// <summary>
    /// One row of the job grid: what MainForm.UpdateDisplay read of a BITS job.
    /// </summary>
    public class BITSJob
    {
        public Guid Guid { get; set; }
        public JobState Status { get; set; }
        /// <summary>
        /// Percent transferred, 0 to 100.
        /// </summary>
        public int Progress { get; set; }
        public Uri Source { get; set; }
        public string Destination { get; set; }
    }
}
