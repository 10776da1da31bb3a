/*
 * Code-behind for a WPF user control whose constructor builds its XAML-declared content by calling
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace App_S332
{
    public partial class SmallIconBtn : UserControl
    {
        public SmallIconBtn()
        {
            InitializeComponent();
        }
    }
}
