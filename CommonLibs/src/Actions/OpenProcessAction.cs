/*
 * Trigger action that hands UriString to the shell to open, with one fallback before giving up
 * quietly.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interactivity;

namespace CommonLibs.Actions
{
    public class OpenProcessAction : TriggerAction<FrameworkElement>
    {
        public static readonly DependencyProperty UriStringProperty = DependencyProperty.Register("UriString", typeof(string), typeof(OpenProcessAction), new PropertyMetadata(null));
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
        /// A blank UriString throws. Otherwise the shell is asked to open the string directly. If
        /// that fails, the same string is passed as an argument to IEXPLORE.EXE, and if that also
        /// fails the action returns without reporting anything.
        /// </summary>
        protected override void Invoke(object parameter)
        {
            if (string.IsNullOrWhiteSpace(UriString))
            {
                throw new NullReferenceException("UriString in OpenProcessAction can not be null.");
            }
            try
            {
                Process.Start(UriString);
            }
            catch (Exception)
            {
                try
                {
                    Process.Start("IEXPLORE.EXE", UriString);
                }
                catch (Exception)
                {
                    return;
                }
            }
        }
    }
}
