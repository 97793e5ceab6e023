/*
 * Declares an asynchronous lookup that returns the drawing models found for a given folder path.
 */
using System.Collections.Generic;
using DrawingCleanupTool.DAS.Client.Models;

namespace DrawingCleanupTool.DAS.Client.Services;

internal interface IDrawingService
{
    public Task<List<DrawingModel>> ListFiles(string folderPath);
}
