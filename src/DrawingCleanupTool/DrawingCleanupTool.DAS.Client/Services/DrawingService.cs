using DrawingCleanupTool.DAS.Client.Constants;
using DrawingCleanupTool.DAS.Client.Logging;
using DrawingCleanupTool.DAS.Client.Models;
using System.Collections.Generic;
using System.IO;

namespace DrawingCleanupTool.DAS.Client.Services;

/// <summary>
///     Lists the drawings of a folder.
/// </summary>
internal class DrawingService : IDrawingService
{
    private static readonly log4net.ILog _logger = LogManager.GetLogger(typeof(DrawingService));

    /// <summary>
    ///     Returns the files of the folder whose extension is one of <see cref="ApplicationConstants.SupportedDrawingExtensions" />,
    ///     leaving out (and logging) those that <see cref="DrawingModel.TryValidate" /> refuses.
    /// </summary>
    public Task<List<DrawingModel>> ListFiles(string folderPath)
    {
        var extensions = ApplicationConstants.SupportedDrawingExtensions;
        var drawings = new List<DrawingModel>();

        foreach (var file in new DirectoryInfo(folderPath).GetFiles())
        {
            if (!extensions.Contains(file.Extension))
            {
                continue;
            }

            if (!DrawingModel.TryValidate(file.Name, file.FullName, out var error, folderPath))
            {
                _logger.Warn($"Skipping drawing {file.FullName}: {error}");
                continue;
            }

            drawings.Add(new DrawingModel(file.Name, file.FullName, folderPath));
        }

        return Task.FromResult(drawings);
    }
}
