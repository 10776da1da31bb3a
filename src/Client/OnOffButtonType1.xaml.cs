/*
 * Toggle control: changing onTag starts the OnAction or OffAction storyboard from its resources
 * and then calls the onTagChangedEvent delegate with the new value. Changing textColor replaces
 * the ONText foreground brush. Both setters do nothing when the value is unchanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Client
{
    /// <summary>
    /// Interaction logic for OnOffButtonType1.xaml
    /// </summary>
    public partial class OnOffButtonType1 : UserControl
    {
        public delegate void OnTagChangedEventHandler(bool onTag);
        /// <summary>
        /// Starts as false without running any storyboard, so assigning false first has no visible
        /// effect.
        /// </summary>
        private bool _onTag = false;
        public bool onTag
        {
            get { return _onTag; }
            set
            {
                if (_onTag != value)
                {
                    _onTag = value;
                    RefreshOnTag();
                    if (onTagChangedEvent != null)
                        onTagChangedEvent(onTag);
                }
            }
        }

        Color _textColor = Color.FromArgb(255, 255, 93, 190);
        public Color textColor
        {
            get { return _textColor; }
            set
            {
                if (_textColor != value)
                {
                    _textColor = value;
                    RefreshTextColor();
                }
            }
        }

        private void RefreshTextColor()
        {
            this.ONText.Foreground = new SolidColorBrush(textColor);
        }
        private void RefreshOnTag()
        {
            if (onTag)
            {
                ((Storyboard)this.Resources["OnAction"]).Begin(this);
            }
            else
            {
                ((Storyboard)this.Resources["OffAction"]).Begin(this);
            }
        }

        /// <summary>
        /// Public delegate field rather than an event: assigning with = replaces any earlier
        /// handler. It is called only when onTag actually changes.
        /// </summary>
        public OnTagChangedEventHandler onTagChangedEvent;
        public OnOffButtonType1()
        {
            this.InitializeComponent();
        }
    }
}
