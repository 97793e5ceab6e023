/*
 * Declares a settable port and an asynchronous submission of drawing models that returns a job
 * submissions summary.
 */
using DrawingCleanupTool.DAS.Client.Models;

namespace DrawingCleanupTool.DAS.Client.Services;

internal interface IWebSocketService
{
    int Port { get; set; }
    Task<JobSubmissionsSummary> SubmitWorkItems(List<DrawingModel> drawings);
}
