/*
 * Registers LoginModel and MainModel with SimpleIoc and makes it the service locator; the
 * properties ask for each type without a key, so every binding to Login or Main shares one cached
 * instance.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using GalvaTor;
using GalvaTor.Login;

namespace ralrizo.ViewModel
{
    /// <summary>
    /// 视图模型定位器：App.xaml 中的资源 Locator，窗口通过它取得各自的视图模型
    /// </summary>
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            SimpleIoc.Default.Register<LoginModel>();
            SimpleIoc.Default.Register<MainModel>();
        }

        public LoginModel Login
        {
            get { return ServiceLocator.Current.GetInstance<LoginModel>(); }
        }

        public MainModel Main
        {
            get { return ServiceLocator.Current.GetInstance<MainModel>(); }
        }
    }
}
