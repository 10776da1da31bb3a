using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace App_S332
{
    /// <summary>
    /// Caption button of the windows. It has no inner Button, so its own MouseLeftButtonDown and
    /// MouseLeftButtonUp reach the handlers the windows attach; it greys out while disabled.
    /// </summary>
    public partial class CommonBtn : UserControl
    {
        public CommonBtn()
        {
            InitializeComponent();
            IsEnabledChanged += (s, e) => LayoutRoot.Background = IsEnabled ? new SolidColorBrush(Color.FromRgb(43, 86, 126)) : Brushes.Gray;
        }

        /// <summary>
        /// 按钮文字
        /// </summary>
        public string ContentStr
        {
            get { return txtContent.Text; }
            set { txtContent.Text = value; }
        }
    }
}
