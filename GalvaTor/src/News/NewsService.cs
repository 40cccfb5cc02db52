/*
 * Builds a NewsCollection from values already held in ParamDictionary. The language is copied, the
 * article array becomes TEXT items and the picture_news array becomes IMAGE items, each marked
 * IsNew. Text items come before image items in AllNews. A group whose value is missing or not a
 * JToken is skipped, while JSON that does not match NewsItem throws to the caller.
 */
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text;

namespace GalvaTor.News
{
    public class NewsService
    {

        /// <summary>
        /// 获得新闻数据
        /// </summary>
        public NewsCollection GetInternetAllNews()
        {


            NewsCollection newsCollection = new NewsCollection();
            newsCollection.Language = ParamDictionary.GetString(EParams.language);

            // The "as" cast yields null both when the value is absent and when it is stored as
            // another type.
            Newtonsoft.Json.Linq.JToken text_news = ParamDictionary.GetValue(EParams.article) as Newtonsoft.Json.Linq.JToken;
            if (text_news != null){
                // The token is turned back into text and deserialized, so its objects' fields map
                // onto NewsItem properties by name.
                List<NewsItem> notices = JsonConvert.DeserializeObject<List<NewsItem>>(text_news.ToString());
                foreach (NewsItem item in notices) {
                    item.NewsType = NewsType.TEXT;
                    item.IsNew = true;                    
                    newsCollection.AllNews.Add(item);
                }
            }


            Newtonsoft.Json.Linq.JToken picture_news = ParamDictionary.GetValue(EParams.picture_news) as Newtonsoft.Json.Linq.JToken;
            if (picture_news != null){
                List<NewsItem> images = JsonConvert.DeserializeObject<List<NewsItem>>(picture_news.ToString());  
                foreach (NewsItem item in images) {
                    item.NewsType = NewsType.IMAGE;
                    item.IsNew = true;                     
                    newsCollection.AllNews.Add(item);
                }
            }

            return newsCollection;
        }
    }
}
