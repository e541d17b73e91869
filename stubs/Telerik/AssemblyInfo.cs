// Stand-in for Telerik UI for WPF: maps the Telerik XAML namespace to the stand-in's CLR
// namespaces and tells WPF where the default look of its own controls is (Themes/Generic.xaml).
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.TreeListView")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Telerik.Windows.Controls.Navigation
{
    /// <summary>
    /// RendaTro imports this namespace but uses nothing from it; this type keeps it in the assembly.
    /// </summary>
    internal static class NamespaceHolder
    {
    }
}

namespace Telerik.Windows.Controls.RibbonView
{
    /// <summary>
    /// RendaTro imports this namespace but uses nothing from it; this type keeps it in the assembly.
    /// </summary>
    internal static class NamespaceHolder
    {
    }
}

namespace Telerik.Windows.Documents
{
    /// <summary>
    /// RendaTro imports this namespace but uses nothing from it; this type keeps it in the assembly.
    /// </summary>
    internal static class NamespaceHolder
    {
    }
}
