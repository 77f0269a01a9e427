using System;

namespace GooglePlayGames
{

    /// <summary>
    /// Callback type to report incremental progress for an element.
    /// </summary>
    /// <param name="id">The id of the element being updated.</param>
    /// <param name="progress">The new progress for the element.</param>
    /// <param name="callback">Callback invoked after the operation completes.
    /// The boolean parameter indicates whether the operation completed successfully.</param>
    internal delegate void ReportProgress(string id, double progress, Action<bool> callback);
}
