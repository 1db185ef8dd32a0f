using System.Windows;

namespace TCast;

public partial class App : Application
{
}
