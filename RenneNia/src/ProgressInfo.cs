/*
 * Describes one progress event, carrying either a status text or a step count, and defines the
 * callback type that receives it.
 */
using System;
using System.Xml.Serialization;

namespace RenneNia
{
    public delegate void ProgressCallbackDelegate(ProgressInfo progressInfo);
    public class ProgressInfo
    {
        public enum ProgressEventType { Progress, NumStepsReceived };

        public int NumSteps { get; set; }
        public string Status { get; set; }
        public ProgressEventType ProgressEvent { get; set; }
        /// <summary>
        /// Free slot for caller data; nothing in this class reads it.
        /// </summary>
        public object UserState { get; set; }

        /// <summary>
        /// Status-only events default to Progress and leave NumSteps at 0.
        /// </summary>
        public ProgressInfo(string status)
        {
            Status = status;
            ProgressEvent = ProgressEventType.Progress;
        }

        public ProgressInfo(string status, ProgressEventType progressEventType)
        {
            Status = status;
            ProgressEvent = progressEventType;
        }
        /// <summary>
        /// Step-count events leave Status null.
        /// </summary>
        public ProgressInfo(int numSteps, ProgressEventType progressEventType)
        {
            NumSteps = numSteps;
            ProgressEvent = progressEventType;
        }
    }
}
