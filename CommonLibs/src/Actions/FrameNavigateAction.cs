/*
 * Trigger action that, when fired, navigates a bound Frame to a URI built from UriString. Both
 * values are dependency properties, so XAML can set or bind them. Invoke checks them in order and
 * throws before navigating if either is missing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace CommonLibs.Actions
{
    public class FrameNavigateAction : TriggerAction<FrameworkElement>
    {
        public static readonly DependencyProperty FrameProperty = DependencyProperty.Register("Frame", typeof(Frame), typeof(FrameNavigateAction), new PropertyMetadata(null));
        public Frame Frame
        {
            get
            {
                return (Frame)GetValue(FrameProperty);
            }
            set
            {
                SetValue(FrameProperty, value);
            }
        }
        public static readonly DependencyProperty UriStringProperty = DependencyProperty.Register("UriString", typeof(string), typeof(FrameNavigateAction), new PropertyMetadata(null));
        public string UriString
        {
            get
            {
                return (string)GetValue(UriStringProperty);
            }
            set
            {
                SetValue(UriStringProperty, value);
            }
        }

        /// <summary>
        /// A null Frame is reported before UriString is checked, and a blank or whitespace-only
        /// UriString also throws. RelativeOrAbsolute accepts both a relative path such as
        /// "Pages/Home.xaml" and a full URI.
        /// </summary>
        protected override void Invoke(object parameter)
        {
            if (Frame == null)
            {
                throw new NullReferenceException("Frame in FrameNavigateAction can not be null.");
            }
            if (string.IsNullOrWhiteSpace(UriString))
            {
                throw new NullReferenceException("UriString in FrameNavigateAction can not be null.");
            }
            Frame.Navigate(new Uri(UriString, UriKind.RelativeOrAbsolute));
        }
    }
}
