using System.Reflection;

// MainWindow.ApplicationVersion; saved connections of a version from 4.5 on hold encrypted
// passwords (Connections.GetServerConnections).
[assembly: AssemblyVersion("4.5.0.0")]
[assembly: AssemblyFileVersion("4.5.0.0")]
