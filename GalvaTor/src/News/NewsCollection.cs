/*
 * Data shapes for news. NewsCollection carries a language code and a list of NewsItem, created
 * empty. NewsService fills NewsItem fields from JSON, and Clone returns a shallow field-by-field
 * copy.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GalvaTor.News
{
    public class NewsCollection
    {
        public String Language { get; set; }
        public List<NewsItem> AllNews { get; set; }

        public NewsCollection()
        {
            AllNews = new List<NewsItem>();
        }
    }

    public class NewsItem
    {
        public NewsType NewsType { get; set; }
        public String Title { get; set; }
        public String Image { get; set; }
        public String Url { get; set; }
        public Boolean IsNew { get; set; }


        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

}
