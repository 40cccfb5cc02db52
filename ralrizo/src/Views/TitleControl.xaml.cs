/*
 * Title block control with three string dependency properties for XAML binding and a button whose
 * click is raised again as the control's own event. The defaults are the property names
 * themselves, so a use that binds nothing shows those words.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ralrizo.Views
{
    /// <summary>
    /// TitleControl.xaml 的交互逻辑
    /// </summary>
    public partial class TitleControl : UserControl
    {
        public TitleControl()
        {
            InitializeComponent();
        }



        /// <summary>
        /// The default value "Title" shows whenever nothing sets or binds the property; Info and
        /// ActionText follow the same pattern.
        /// </summary>
        public static readonly DependencyProperty TitleProperty
            = DependencyProperty.Register("Title", typeof(string), typeof(TitleControl), new PropertyMetadata("Title"));
        public string Title
        {
            get
            {
                return (string)GetValue(TitleProperty);
            }
            set
            {
                SetValue(TitleProperty, value);
            }
        }

        public static readonly DependencyProperty InfoProperty
            = DependencyProperty.Register("Info", typeof(string), typeof(TitleControl), new PropertyMetadata("Info"));
        public string Info
        {
            get
            {
                return (string)GetValue(InfoProperty);
            }
            set
            {
                SetValue(InfoProperty, value);
            }
        }

        public static readonly DependencyProperty ActionTextProperty
            = DependencyProperty.Register("ActionText", typeof(string), typeof(TitleControl), new PropertyMetadata("ActionText"));
        public string ActionText
        {
            get
            {
                return (string)GetValue(ActionTextProperty);
            }
            set
            {
                SetValue(ActionTextProperty, value);
            }
        }


        public event EventHandler ButtonClick;
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // With no subscriber the click does nothing; the sender passed on is this control, not
            // the inner button, and the args are the button's RoutedEventArgs.
            if (ButtonClick != null)
            {
                ButtonClick(this, e);
            }
        }
    }
}
