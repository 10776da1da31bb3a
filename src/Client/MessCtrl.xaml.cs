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
            // Opacity 0 only hides the panel visually; it keeps its layout space and still
            // receives mouse input.
            this.Opacity = 0;
        }
    }
}
