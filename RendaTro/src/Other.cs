/*
 * Declares a callback type that receives a progress context, and a task list with a
 * synchronous-run flag.
 */
using System.Threading.Tasks;
using System.Collections.Generic;

namespace RendaTro
{
    public delegate void ProgressWorkerDelegate(IProgressContext progressContext);

    internal struct TaskGroup
    {
        public bool RunSynchronously;
        public List<Task> Tasks;
    }
}
