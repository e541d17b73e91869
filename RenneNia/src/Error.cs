/*
 * Captures an error as serializable data: code, message, details, program, calling method and
 * stack trace, plus a list of nested errors. The non-default constructors mark the error
 * unsuccessful and record the current stack. They also record the name of the method that built
 * the error, which GetPreviousMethodName finds by walking the stack past the Error constructors
 * themselves. Clear resets the fields to the success state but keeps ErrorList.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

namespace RenneNia
{
    /// <summary>
    /// Holds a name and a display flag, serialized as XML attributes; Error itself does not use
    /// this struct.
    /// </summary>
    public struct Method
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public bool Display { get; set; }
    }

    public class Error
    {
        //properties
        [XmlElement]
        public Boolean Success = true;

        [XmlElement("ErrorCode")]
        public string ErrorCode = "";

        [XmlElement("Program")]
        public string Program = "";
        [XmlElement("Method")]
        public string Method = "";

        [XmlElement("Message")]
        public string Message = "";
        [XmlElement("Details")]
        public string Details = "";
        [XmlElement("StackTrace")]
        public string StackTrace = "";
        /// <summary>
        /// Kept out of JSON, data-contract and XML output; only the exception constructor sets it.
        /// </summary>
        [System.Web.Script.Serialization.ScriptIgnore]
        [IgnoreDataMember]
        [XmlIgnore]
        public Exception Exception { get; set; }

        /// <summary>
        /// Nested errors; every constructor creates this list, and Clear leaves it as it is.
        /// </summary>
        public List<Error> ErrorList;

        //Constructors
        public Error()
        {
            ErrorList = new List<Error>();
        }
        public Error(string AppSection, string ErrCode, string ErrMsg, string ErrDetails, string File, int Line, string Stack)
            : this(ErrCode, AppSection + ":" + ErrMsg, ErrDetails)
        {
            if (!string.IsNullOrEmpty(File)) Program = File + ":" + Line.ToString();
            if (!string.IsNullOrEmpty(Stack)) StackTrace = Stack;
        }
        public Error(string ErrCode, string ErrMsg)
            : this(ErrCode, ErrMsg, "")
        {
            ErrorList = new List<Error>();
        }
        public Error(string ErrCode, string ErrMsg, string ErrDetails)
        {
            System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace(true);

            Success = false;
            ErrorCode = ErrCode;
            Message = ErrMsg;
            Program = AppDomain.CurrentDomain.FriendlyName;
            // Passes the frame of this constructor so the lookup can start from it and report the
            // caller.
            Method = GetPreviousMethodName(new System.Diagnostics.StackFrame().GetMethod());
            StackTrace = stackTrace.ToString();
            Details = ErrDetails;
            ErrorList = new List<Error>();
        }

        public Error(string ErrCode, string ErrMsg, Exception ErrException)
        {
            System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace(true);

            Success = false;
            ErrorCode = ErrCode;
            Message = ErrMsg;
            Program = AppDomain.CurrentDomain.FriendlyName;
            Method = GetPreviousMethodName(new System.Diagnostics.StackFrame().GetMethod());
            StackTrace = stackTrace.ToString();
            // A null exception throws here, before Exception and ErrorList are set.
            Details = ErrException.Message;
            Exception = ErrException;
            ErrorList = new List<Error>();
        }
        /// <summary>
        /// Scans a fresh stack trace for the frame running currentMethod, then steps over any
        /// further Error constructor frames. A chain like caller → Error(code,msg) →
        /// Error(code,msg,details) therefore yields the caller, as ReflectedType.Name. If no frame
        /// matches, the result is empty; any exception, including stepping past the last frame,
        /// also gives empty.
        /// </summary>
        private string GetPreviousMethodName(System.Reflection.MethodBase currentMethod)
        {
            string methodName = string.Empty;
            try
            {
                System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(true);
                for (int i = 0; i < st.FrameCount; i++)
                {
                    System.Diagnostics.StackFrame sf = st.GetFrame(i);
                    System.Reflection.MethodBase currMethodBase = sf.GetMethod();
                    if (currMethodBase == currentMethod)
                    {
                        if (i + 1 <= st.FrameCount)
                        {
                            int j = i + 1;
                            while (j < st.FrameCount && st.GetFrame(j).GetMethod() is System.Reflection.ConstructorInfo
                                && st.GetFrame(j).GetMethod().DeclaringType == typeof(Error))
                                j++;
                            System.Diagnostics.StackFrame previousStackFrame = st.GetFrame(j);
                            System.Reflection.MethodBase previousMethod = previousStackFrame.GetMethod();
                            methodName = previousMethod.ReflectedType + "." + previousMethod.Name;
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                return string.Empty;
            }
            return methodName;
        }
        public void Clear()
        {
            // Returns the object to its default success state; ErrorList keeps its entries.
            Success = true;
            ErrorCode = "";
            Program = "";
            Method = "";
            Message = "";
            Details = "";
            StackTrace = "";
            Exception = null;
        }
    }
}
