/*
 * WPF application class whose constructor only calls the base Application constructor.
 */
using System.Windows;

namespace Client
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    /// 
    public partial class App : System.Windows.Application
    {
        public App()
            : base()
        { }
     
    }
}
