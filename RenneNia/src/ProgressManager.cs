/*
 * Static helpers that wrap a status in a ProgressInfo and hand it to the caller's callback,
 * synchronously on the calling thread.
 */
using System;
using System.Xml.Serialization;

namespace RenneNia
{   
    public class ProgressManager
    {
        
        public static void ReportProgress(string status, ProgressCallbackDelegate callback)
        {
            ReportProgress(status, ProgressInfo.ProgressEventType.Progress, callback);
        }

        public static void ReportProgress(string status, ProgressInfo.ProgressEventType progressEventType, ProgressCallbackDelegate callback)
        {
            ProgressInfo progressInfo = new ProgressInfo(status, progressEventType);
            ReportProgress(progressInfo, callback);
            
        }

        public static void ReportProgress(ProgressInfo progressInfo, ProgressCallbackDelegate callback)
        {
            // A null callback makes every overload a no-op, so callers may pass null to turn
            // reporting off.
            if(callback == null) return;
            callback(progressInfo);
        }
    }
}
