using System.Text;
using System.Windows;

namespace TALNEVEL
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // Commands, search and connect encode their text with GBK, which .NET knows only once
            // the code page provider is registered.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            base.OnStartup(e);
        }
    }
}
