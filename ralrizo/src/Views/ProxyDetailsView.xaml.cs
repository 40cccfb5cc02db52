/*
 * Window with no code-behind logic beyond loading its XAML-defined content.
 */
namespace ralrizo.Views
{
    using System.Windows;

    /// <summary>
    /// ProxyDetailsView.xaml 的交互逻辑
    /// </summary>
    public partial class ProxyDetailsView : Window
    {
        public ProxyDetailsView()
        {
            InitializeComponent();
        }
    }
}
