/*
 * View-model for the news panel. The constructor starts a background task that runs LoadNews.
 * LoadNews asks NewsService for all items and splits them by type into Notices (TEXT) and Images
 * (IMAGE). Each list replaces its collection as a whole, so bindings see one property change each.
 * Clicking an item clears its IsNew flag and opens its URL, but only when the URL is an absolute
 * http or https address.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace GalvaTor.News
{
    public class NewsModel : ViewModelBase
    {
        private ObservableCollection<NewsItem> images;
        public ObservableCollection<NewsItem> Images
        {
            get { return images; }
            set { Set(() => Images, ref images, value); }
        }

        private ObservableCollection<NewsItem> _Notices;
        public ObservableCollection<NewsItem> Notices
        {
            get { return _Notices; }
            set { Set("Notices", ref _Notices, value); }
        }

        /// <summary>
        /// Created empty in the constructor and not filled by this class.
        /// </summary>
        public ObservableCollection<NewsItem> Questions { get; set; }

        public ICommand NewsItemClickCommand { get; set; }
        private void OnNewsItemClick(NewsItem newsItem)
        {
            // IsNew is cleared before the URL is checked, so an item with an unusable URL also
            // loses its new mark.
            newsItem.IsNew = false;
            try{
                System.Uri uri;
                // Relative strings and other schemes such as "file:" fail this check and open
                // nothing.
                if (System.Uri.TryCreate(newsItem.Url, System.UriKind.Absolute, out uri) &&
                    (uri.Scheme == System.Uri.UriSchemeHttp || uri.Scheme == System.Uri.UriSchemeHttps))
                {
                    System.Diagnostics.Process.Start(uri.AbsoluteUri);
                }
            }
            catch { }
        }
        

        public NewsModel()
        {
            Notices = new ObservableCollection<NewsItem>();
            Questions = new ObservableCollection<NewsItem>();
            NewsItemClickCommand = new RelayCommand<NewsItem>(OnNewsItemClick);

            //加载新闻
            try{
                // The try only covers scheduling the task. An exception thrown inside LoadNews
                // ends up in the returned Task, which is not awaited here.
                Task.Factory.StartNew(() =>
                {
                    LoadNews();
                });
            }
            catch { }

            
        }

        
        public void LoadNews(){

            // GetInternetAllNews returns a collection, possibly empty, or throws. Items of any
            // type other than TEXT or IMAGE are ignored below.
            NewsCollection result = (new NewsService()).GetInternetAllNews();
            List<NewsItem> text_news = new List<NewsItem>();
            List<NewsItem> picture_news = new List<NewsItem>();

            foreach (NewsItem item in result.AllNews) {

                if (item.NewsType == NewsType.TEXT) {
                    try {
                        text_news.Add(item);
                        
                    } catch { }
                }

                if (item.NewsType == NewsType.IMAGE){
                    try {
                        picture_news.Add(item);
                    } catch { }
                }
            }

            try{
                // New collections are assigned on the background task's thread, replacing the ones
                // created in the constructor.
                Notices = new ObservableCollection<NewsItem>(text_news);
            }
            catch { }

            try{
                Images = new ObservableCollection<NewsItem>(picture_news);
            }
            catch { }

        }
    }
}
