/*
 * User control with no logic of its own beyond loading its XAML layout.
 */
namespace ralrizo.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// NewsView.xaml 的交互逻辑
    /// </summary>
    public partial class NewsView : UserControl
    {
        public NewsView()
        {
            InitializeComponent();
        }

    }
}
