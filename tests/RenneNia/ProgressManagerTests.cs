/*
 * Checks that ProgressManager wraps a plain status in a ProgressInfo of type Progress, passes a
 * ready ProgressInfo through, and does nothing, without throwing, when the callback is null.
 */
using System.Collections.Generic;
using RenneNia;
using Xunit;

namespace Backend.Tests.RenneNia
{
    public class ProgressManagerTests
    {
        [Fact]
        public void ReportsProgressToTheCallbackWhenThereIsOne()
        {
            var reports = new List<ProgressInfo>();

            ProgressManager.ReportProgress("Loading cubes", reports.Add);
            ProgressManager.ReportProgress(new ProgressInfo(4, ProgressInfo.ProgressEventType.NumStepsReceived), reports.Add);
            ProgressManager.ReportProgress("Nobody listens", null);

            // There are two reports because the call with a null callback added none.
            Assert.Equal(2, reports.Count);
            Assert.Equal("Loading cubes", reports[0].Status);
            Assert.Equal(ProgressInfo.ProgressEventType.Progress, reports[0].ProgressEvent);
            Assert.Equal(4, reports[1].NumSteps);
        }
    }
}
