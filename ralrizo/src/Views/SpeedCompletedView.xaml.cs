/*
 * Control whose click handler re-raises the click as SpeedAgain, with this control as sender and
 * the original arguments. Nothing happens when there is no subscriber.
 */
namespace ralrizo.Views
{
    using System;
    using System.Windows.Controls;

    /// <summary>
    /// SpeedCompletedView.xaml 的交互逻辑
    /// </summary>
    public partial class SpeedCompletedView : UserControl
    {
        public SpeedCompletedView()
        {
            InitializeComponent();
        }

        public event EventHandler SpeedAgain;

        private void OnSpeedAgainClick(object sender, EventArgs e)
        {
            if (this.SpeedAgain != null)
            {
                this.SpeedAgain(this, e);
            }
        }

    }
}
