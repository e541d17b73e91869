using System.Windows;

namespace RendaTro
{
    public partial class App : System.Windows.Application
    {
    }
}
