/*
 * Holds the settings for launching an external executable: optional credentials, working
 * directory, arguments, timeout, output callbacks, a pipe flag and an output file. Inside
 * namespace RenneNia this type takes precedence over System.Diagnostics.ProcessStartInfo despite
 * the using directive.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Threading;
using System.Runtime.Remoting.Messaging;

namespace RenneNia
{
	public class ProcessStartInfo
	{        
        public Action<string> OutputDataReceived { get; set; }
        public Action<string> ErrorDataReceived { get; set; }
        public string Username { get; set; }       
        public string Password { get; set; }    
        public string Domain { get; set; }    
        public string CurrentDirectory { get; set; }       
        public string ExePath { get; set; }
        public string Arguments { get; set; }
        public int Timeout { get; set; }


        //IO Pipe handling
        public bool EnableIOPipes { get; set; }

        //Write to output
        public string OutputFile { get; set; }

    }
}
