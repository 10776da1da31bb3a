using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Client;
using System.Net.Sockets;
using System.Windows.Threading;

namespace Client
{
    public partial class MessCtrl : UserControl
    {
        public MessCtrl()
        {
            InitializeComponent();
        }

        private void btnConfirm_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Collapsed gives up the panel's layout space and its mouse input too.
            this.Visibility = Visibility.Collapsed;
        }
    }
}
