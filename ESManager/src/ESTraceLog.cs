using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace ESManager
{
    /// <summary>
    /// One trace entry: a message, its event type and optional additional information.
    /// </summary>
    public class ESTraceItem
    {
        public ESTraceItem(string text, EventLogEntryType eType = EventLogEntryType.Information, object additionalInfo = null, int eventID = 0)
        {
            Time = DateTime.Now;
            Text = text ?? "";
            EventType = eType;
            AdditionalInfo = additionalInfo;
            EventID = eventID;
        }

        /// <summary>
        /// The text defaults to the exception's message; the stack trace becomes the additional information when none is given.
        /// </summary>
        public ESTraceItem(Exception ex, string text = null, EventLogEntryType eType = EventLogEntryType.Error, object additionalInfo = null, int eventID = 0)
            : this(String.IsNullOrEmpty(text) ? ex.Message : text + " " + ex.Message, eType, additionalInfo ?? ex.StackTrace, eventID)
        {
        }

        public DateTime Time { get; set; }
        public string Text { get; set; }
        public EventLogEntryType EventType { get; set; }
        public object AdditionalInfo { get; set; }
        public int EventID { get; set; }

        /// <summary>
        /// Writes the entry at the end of the XML log in the stream, before the closing tag, and closes the log again.
        /// </summary>
        public void WriteToFile(Stream stream, bool bVerbose)
        {
            string endTag = "</TraceEntries>";
            if (stream.Length >= endTag.Length)
                stream.Seek(-endTag.Length, SeekOrigin.End);
            else
            {
                stream.Seek(0, SeekOrigin.Begin);
                stream.SetLength(0);
                byte[] bStart = Encoding.UTF8.GetBytes("<TraceEntries>" + Environment.NewLine);
                stream.Write(bStart, 0, bStart.Length);
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("\t<TraceEntry>" + Environment.NewLine);
            sb.Append("\t\t<Time>" + Time.ToString("s") + "</Time>" + Environment.NewLine);
            sb.Append("\t\t<Type>" + EventType + "</Type>" + Environment.NewLine);
            sb.Append("\t\t<EventID>" + EventID + "</EventID>" + Environment.NewLine);
            sb.Append("\t\t<Message>" + System.Security.SecurityElement.Escape(Text) + "</Message>" + Environment.NewLine);
            if (bVerbose && AdditionalInfo != null)
                sb.Append("\t\t<AdditionalInfo>" + System.Security.SecurityElement.Escape(AdditionalInfo.ToString()) + "</AdditionalInfo>" + Environment.NewLine);
            sb.Append("\t</TraceEntry>" + Environment.NewLine);
            sb.Append(endTag);

            byte[] buffer = Encoding.UTF8.GetBytes(sb.ToString());
            stream.Write(buffer, 0, buffer.Length);
            stream.Flush();
        }
    }

    /// <summary>
    /// Writes the manager's trace entries to the trace listeners.
    /// </summary>
    public static class ESTraceLog
    {
        public static void AddItem(string text)
        {
            AddItem(new ESTraceItem(text));
        }

        public static void AddItem(Exception ex)
        {
            AddItem(new ESTraceItem(ex));
        }

        private static void AddItem(ESTraceItem item)
        {
            Trace.WriteLine(item.EventType + ": " + item.Text);
        }
    }
}
