using ManagedInterfaces;
using MediaManager.Progress;

namespace MediaManager.ViewModel
{
    /// <summary>
    /// The progress of the operation the module is busy with (loading devices, saving, exporting),
    /// shown in the status area.
    /// </summary>
    public class ProgressVm : BindableObject
    {
        private ProgressItem currentProgress;

        /// <summary>
        /// The running operation, or null when the module is idle.
        /// </summary>
        public ProgressItem CurrentProgress
        {
            get { return currentProgress; }
            set
            {
                if (SetAndNotify(ref currentProgress, value))
                    Notify(nameof(IsBusy));
            }
        }

        public bool IsBusy => currentProgress != null;
    }
}
