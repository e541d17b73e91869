/*
 * Starts the application and handles three process-wide concerns. The constructor hooks assembly
 * resolution so that a referenced library the runtime cannot find is loaded from a resource
 * embedded in the executable. When the process gets command-line arguments, the startup handler
 * fills a CommandLineArgs object, runs it and shuts down without opening a window. Unhandled
 * exceptions on the UI thread are shown, logged and marked handled, so the application keeps
 * running.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using RendaTro.UtilityClasses;

namespace RendaTro
{
    public partial class App : System.Windows.Application
    {
        public App()
        {
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }

        /// <summary>
        /// Returns null when nothing matches or any step throws, which tells the runtime that
        /// resolution failed.
        /// </summary>
        private static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            Assembly MyAssembly = null;
            Assembly ExecutingAssembly = Assembly.GetExecutingAssembly();
            try
            {
                // Keeps the simple name before the first comma: "DiffPlex, Version=...,
                // Culture=neutral" becomes "DiffPlex.dll". A name with no comma makes IndexOf
                // return -1, Substring throws, and the catch leads to a null result.
                String ResourceName = args.Name.Substring(0, args.Name.IndexOf(',')) + ".dll";
                var resources = ExecutingAssembly.GetManifestResourceNames();
                foreach (var resource in resources)
                {
                    // Matches by suffix, so a namespaced resource such as "RendaTro.DiffPlex.dll"
                    // is found; the loop stops at the first match.
                    if (resource.EndsWith(ResourceName))
                    {
                        var resourceName = resource;
                        using (System.IO.Stream stream = ExecutingAssembly.GetManifestResourceStream(resourceName))
                        {
                            if (stream == null) return null;
                            Byte[] block = new Byte[stream.Length];
                            stream.Read(block, 0, block.Length);
                            MyAssembly = Assembly.Load(block);
                        }
                        break;
                    }
                }
            }
            catch
            {
                //	do nothing, fall through
            }
            return (MyAssembly);
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            CommandLineArgs commandLineArgs = new CommandLineArgs();
            if (e.Args.Length > 0)
            {
                // No main window for a command-line run: StartupUri is read after this event.
                StartupUri = null;
                // Unrecognised arguments are ignored, and a repeated flag overwrites the earlier
                // value. The values read after "-f" and "-command" are also visited as arguments
                // themselves, but they do nothing unless they equal a flag.
                for (int arg = 0; arg < e.Args.Length; arg++)
                {
                    switch (e.Args[arg])
                    {
                        case "-s":
                            commandLineArgs.Operation = "snapshot";
                            break;
                        case "-f":
                            commandLineArgs.SourceFileName = e.Args[arg + 1];
                            break;
                        case "-split":
                            commandLineArgs.SplitFiles = true;
                            break;
                        case "-command":
                            commandLineArgs.PostExecuteCommand = e.Args[arg + 1];
                            break;
                    }
                }
                commandLineArgs.Run();
                // Shutdown follows Run, so the process ends once the command-line work returns.
                Application.Current.Shutdown();
            }
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            System.Windows.MessageBox.Show(
              "Error: " + e.Exception.Message + Environment.NewLine + "See error logs for details.",
              "Unhandled Exception", MessageBoxButton.OK, MessageBoxImage.Warning);
            try
            {
                Log.WriteToErrorLog(e.Exception, "Unhandled exception");
            }
            catch
            {
                //something bad, perhaps logging is not writing
            }
            // Marking the exception handled stops WPF from ending the process after the message
            // box.
            e.Handled = true;
        }
    }
}
