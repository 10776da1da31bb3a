/*
 * A small user control that shows a sound on/off state: setting IsOpenSound to false shows the two
 * mute marks EMuted and RMuted, and setting it to true hides them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace App_S332
{
    public partial class SmallIconSoundBtn : UserControl
    {
        public SmallIconSoundBtn()
        {
            //初始化界面
            InitializeComponent();
        }

        //声音开关
        bool _IsOpenSound = true;
        /// <summary>
        /// The field starts true without running this setter, so until the property is first
        /// assigned the mute marks keep whatever visibility the XAML gives them.
        /// </summary>
        public bool IsOpenSound
        {
            get { return _IsOpenSound; }
            set
            {
                _IsOpenSound = value;
                //取消静音则开启
                if (value)
                {
                    EMuted.Visibility = System.Windows.Visibility.Hidden;
                    RMuted.Visibility = System.Windows.Visibility.Hidden;
                }
                //否则关闭
                else
                {
                    EMuted.Visibility = System.Windows.Visibility.Visible;
                    RMuted.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }
    }
}
