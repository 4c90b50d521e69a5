using System.Runtime.CompilerServices;

namespace DalleTra
{
    /// <summary>
    /// Provides UI-thread-bound loading support for blocking database and file operations.
    /// The supplied work runs on a threadpool thread so the loading spinner never freezes.
    /// </summary>
    public static class LoadingHelper
    {
        /// <summary>
        /// Runs <paramref name="operation"/> without blocking the UI thread and optionally
        /// applies its result in the calling form's synchronization context.
        /// </summary>
        /// <typeparam name="T">The operation result type.</typeparam>
        /// <param name="owner">Control/form used to place the spinner and marshal updates.</param>
        /// <param name="message">Loading message shown while the operation is running.</param>
        /// <param name="operation">Blocking work, commonly a DAL/database call, to execute off the UI thread.</param>
        /// <param name="updateInterface">Optional callback that runs on the UI thread after completion.</param>
        /// <returns>The value returned by <paramref name="operation"/>.</returns>
        public static async Task<T> RunAsync<T>(Control owner, string message, Func<T> operation, Action<T> updateInterface = null)
        {
            // Both are checked before any window appears so bad arguments leave nothing on screen.
            if (owner is null) throw new ArgumentNullException(nameof(owner));
            if (operation is null) throw new ArgumentNullException(nameof(operation));

            using var loadingForm = new LoadingForm(message);

            var owningForm = owner.FindForm();
            // Manual placement because CenterParent has no effect for a modeless Show.
            loadingForm.StartPosition = FormStartPosition.Manual;
            if (owningForm is not null)
            {
                // Centres over the owning form; e.g. a 1000-pixel-wide form at Left 100 gives 100
                // + (1000 - 320) / 2 = 440.
                loadingForm.Location = new Point(
                    owningForm.Left + ((owningForm.Width - loadingForm.Width) / 2),
                    owningForm.Top + ((owningForm.Height - loadingForm.Height) / 2));
                loadingForm.Show(owningForm);
            }
            else
            {
                var workingArea = Screen.FromControl(owner).WorkingArea;
                loadingForm.Location = new Point(
                    workingArea.Left + ((workingArea.Width - loadingForm.Width) / 2),
                    workingArea.Top + ((workingArea.Height - loadingForm.Height) / 2));
                loadingForm.Show();
            }

            try
            {
                // Started before the work so quick operations still show the window for at least
                // half a second instead of flashing.
                var minimumDisplayTime = Task.Delay(500);

                // Give the modal dashboard a chance to paint before starting blocking work.
                await Task.Yield();

                var operationTask = Task.Run(operation);
                // WhenAll waits for both; the second await unwraps the result and rethrows any
                // exception from the operation.
                await Task.WhenAll([operationTask, minimumDisplayTime]);

                var result = await operationTask;
                // Runs after the awaits, so it is on the caller's UI context when RunAsync was
                // called from the UI thread.
                updateInterface?.Invoke(result);
                return result;
            }
            finally
            {
                // The window closes whether the work succeeded or threw.
                loadingForm.Close();
            }
        }
    }
}
