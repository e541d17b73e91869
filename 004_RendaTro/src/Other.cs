using System.Threading.Tasks;
using System.Collections.Generic;

namespace RendaTro
{
    public delegate void ProgressWorkerDelegate(IProgressContext progressContext);

    public interface IProgressContext
    {
        void UpdateProgress(double progress);
        void UpdateStatus(string status);
        void NextStep(string status);
        void UpdateStatus(string status, double progress);
        void SetProgressBarSize(double size);
        void Finish();
        /// <summary>
        /// Long-running work should poll Canceled and stop on its own, since nothing here
        /// interrupts it.
        /// </summary>
        bool Canceled { get; }
    }

    internal struct TaskGroup
    {
        /// <summary>
        /// Tells whether the Tasks in this group run synchronously; Tasks may be null in a default
        /// struct.
        /// </summary>
        public bool RunSynchronously;
        public List<Task> Tasks;
    }
}
