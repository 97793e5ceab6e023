/*
 * Tallies the per-drawing outcomes of a work-item submission run: counts, drawing lists and error
 * messages, filled in by the submitting code.
 */
using System.Collections.Generic;

namespace DrawingCleanupTool.DAS.Client.Models
{
    public class JobSubmissionsSummary
    {
        public int SuccessfulCount { get; set; }
        public int FailedCount { get; set; }
        public int TotalCount => SuccessfulCount + FailedCount;
        public List<string> SuccessfulDrawings { get; set; } = new List<string>();
        public List<string> FailedDrawings { get; set; } = new List<string>();
        public List<string> Errors { get; set; } = new List<string>();
        
        /// <summary>
        /// False for an empty run, since TotalCount is then zero.
        /// </summary>
        public bool AllSuccessful => FailedCount == 0 && TotalCount > 0;
    }
}
