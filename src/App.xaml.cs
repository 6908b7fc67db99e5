using System.Windows;

namespace EvlaNo
{
    public partial class App : Application
    {
    }
}
