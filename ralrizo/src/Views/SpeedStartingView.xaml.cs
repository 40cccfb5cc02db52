/*
 * Control whose button handler forwards the click as SpeedStarted, with this control as sender and
 * the original routed arguments. Nothing happens when there is no subscriber.
 */
namespace ralrizo.Views
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// SpeedStartingView.xaml 的交互逻辑
    /// </summary>
    public partial class SpeedStartingView : UserControl
    {
        public SpeedStartingView()
        {
            InitializeComponent();
        }

        public event RoutedEventHandler SpeedStarted = null;

        private void OnSpeedButtonClick(object sender, RoutedEventArgs e)

        {
            if (this.SpeedStarted != null)
            {
                this.SpeedStarted(this, e);
            }
        }
    }
}
