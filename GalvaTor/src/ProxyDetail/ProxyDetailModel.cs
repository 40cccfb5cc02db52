/*
 * View-model for the per-connection traffic table. Batches of TrafficInfo arrive through the
 * PROXY_DETAIL_UPDATE message and are merged into ProxyItem rows keyed by process name, domain,
 * remote IP, port and protocol. A matching row gets the batch's download and upload amounts added,
 * and an unmatched record becomes a new row. After each merge, rows are sorted by combined
 * traffic, largest first, renumbered from 1 and published as a new collection. The overall total
 * is accumulated separately from each record's TotalTrafficAmount. Update and the two clear
 * commands share one lock. Amounts are displayed divided by 1,000,000 with two decimals.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using static LonlifeFDS.LonlifeFD;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace GalvaTor.ProxyDetail
{
    public class ProxyDetailModel : ViewModelBase
    {
        private ObservableCollection<ProxyItem> _ProxyItemSource;
        public ObservableCollection<ProxyItem> ProxyItemSource
        {
            get { return _ProxyItemSource; }
            set { Set("ProxyItemSource", ref _ProxyItemSource, value); }
        }

        /// <summary>
        /// Running total across all batches. The setter also refreshes ShowTotalStreamLimit: for
        /// example, 2500000 shows "2.50".
        /// </summary>
        private Double _RealTotalStreamLimit;
        public Double RealTotalStreamLimit
        {
            get { return _RealTotalStreamLimit; }
            set
            {
                Set("RealTotalStreamLimit", ref _RealTotalStreamLimit, value);
                ShowTotalStreamLimit = (value / 1000000).ToString("F2");
            }
        }

        private String _ShowTotalStreamLimit;
        public String ShowTotalStreamLimit
        {
            get { return _ShowTotalStreamLimit; }
            set { Set("ShowTotalStreamLimit", ref _ShowTotalStreamLimit, value); }
        }

        /// <summary>
        /// MVVM Light delivers the message on the sender's thread, so this lock keeps Update and
        /// the clear commands from interleaving.
        /// </summary>
        private readonly object lockHelper = new object();
        public void Update(List<TrafficInfo> TrafficInfoList)
        {
            try{
                  lock (lockHelper){
                  
                      // Merges into a copy of the list. The rows are the same objects, so their
                      // amounts change in place, and only the collection itself is rebuilt.
                      List<ProxyItem> allData = new List<ProxyItem>();
                      Double updateStream = 0;
                      foreach (var item in ProxyItemSource){
                          allData.Add(item);
                      }
                      
                      for (int i = 0; i < TrafficInfoList.Count; i++){
                          Boolean isMatch = false;
                          // Linear search: each record is compared with every existing row until
                          // the first match, then stops.
                          for (int j = 0; j < allData.Count; j++){
                              // An exception while comparing one row skips that row and moves on
                              // to the next.
                              try{
                                  if (TrafficInfoList[i].ProcessName == allData[j].ProccessName &&
                                      TrafficInfoList[i].Domain == allData[j].Domain &&
                                      TrafficInfoList[i].RemoteIpString == allData[j].Ip &&
                                      TrafficInfoList[i].RemotePortString == allData[j].Port &&
                                      TrafficInfoList[i].ProtocolString == allData[j].Protocol){

                                      // Amounts are added, so each batch is counted on top of
                                      // everything received before.
                                      allData[j].RealDownStreamLimit += TrafficInfoList[i].DownloadTrafficAmount;
                                      allData[j].RealUpStreamLimit += TrafficInfoList[i].UploadTrafficAmount;

                                      isMatch = true;
                                      break;
                                  }
                              }
                              catch { }
                          }

                          // The total takes TotalTrafficAmount from every record, matched or not,
                          // rather than summing the row amounts.
                          updateStream += TrafficInfoList[i].TotalTrafficAmount;
                          if (isMatch==false){
                              ProxyItem item = new ProxyItem(){
                                  ProccessName = TrafficInfoList[i].ProcessName,
                                  Domain = TrafficInfoList[i].Domain,
                                  Ip = TrafficInfoList[i].RemoteIpString,
                                  Port = TrafficInfoList[i].RemotePortString,
                                  Protocol = TrafficInfoList[i].ProtocolString,
                                  RealDownStreamLimit = TrafficInfoList[i].DownloadTrafficAmount,
                                  RealUpStreamLimit = TrafficInfoList[i].UploadTrafficAmount,
                                  Index = allData.Count + 1
                              };
                              allData.Add(item);
                          }
                        
                      }
                      RealTotalStreamLimit += updateStream;

                      // OrderByDescending is stable, so rows with equal totals keep their merge
                      // order.
                      allData = allData.OrderByDescending(target => target.RealDownStreamLimit + target.RealUpStreamLimit).ToList();

                      for (int j = 0; j < allData.Count; j++){
                          // Renumbers 1..n in sorted order. For example, the row with the most
                          // traffic gets Index 1.
                          allData[j].Index = j + 1;
                      }

                      // A single property change tells the view to rebind to the rebuilt list.
                      ProxyItemSource = new ObservableCollection<ProxyItem>(allData);
                  }

            }
            catch{}
        }

        #region command
        public ICommand StreamLimitClear { get; set; }
        /// <summary>
        /// Keeps every row but zeroes its amounts. Later batches then add onto zero for the same
        /// connections.
        /// </summary>
        private void StreamLimitClearExcute()
        {
            lock (lockHelper){
                foreach (var item in ProxyItemSource) {
                    item.RealDownStreamLimit = 0;
                    item.RealUpStreamLimit = 0;
                }
                // Zeroing the total also resets the displayed total to "0.00".
                RealTotalStreamLimit = 0;           
            }
           
        }

        public ICommand DataClear { get; set; }
        private void DataClearExcute()
        {
             lock (lockHelper) {
             
                 // Clearing the old collection first notifies anything still bound to it, before
                 // the property switches to a new empty collection.
                 ProxyItemSource.Clear();
                 ProxyItemSource = new ObservableCollection<ProxyItem>();
                 RealTotalStreamLimit = 0;
             }
        }
        #endregion
        
        public ProxyDetailModel()
        {
            ProxyItemSource = new ObservableCollection<ProxyItem>();

            // Update runs on whichever thread sends PROXY_DETAIL_UPDATE, with this model as the
            // registered recipient.
            Messenger.Default.Register<List<TrafficInfo>>(this, MessengerToken.PROXY_DETAIL_UPDATE, Update);
            StreamLimitClear = new RelayCommand(StreamLimitClearExcute);
            DataClear = new RelayCommand(DataClearExcute);
            // The setter runs even when the value is unchanged, so this sets ShowTotalStreamLimit
            // to "0.00" instead of leaving it null.
            RealTotalStreamLimit = 0;
        }
        
    }

    public class ProxyItem : ViewModelBase
    {

        private int _Index;
        public int Index
        {
            get { return _Index; }
            set { Set("Index", ref _Index, value); }
        }

        private String _ProccessName;
        public String ProccessName
        {
            get { return _ProccessName; }
            set { Set("ProccessName", ref _ProccessName, value); }
        }

        private String _Domain;
        public String Domain
        {
            get { return _Domain; }
            set { Set("Domain", ref _Domain, value); }
        }

        private String _Ip;
        public String Ip
        {
            get { return _Ip; }
            set { 
                Set("Ip", ref _Ip, value);
                IpAndPort = Ip + ":" + Port;
            }

        }

        private String _Port;
        public String Port
        {
            get { return _Port; }
            set { 
                Set("Port", ref _Port, value);
                IpAndPort =  Ip + ":" + Port;
            }
        }

        private String _IpAndPort;
        public String IpAndPort
        {
            get { return _IpAndPort; }
            set { Set("IpAndPort", ref _IpAndPort, value); }
        }

        private String _Protocol;
        public String Protocol
        {
            get { return _Protocol; }
            set { Set("Protocol", ref _Protocol, value); }
        }

        private String _ShowDownStreamLimit;
        public String ShowDownStreamLimit
        {
            get { return _ShowDownStreamLimit; }
            set { Set("ShowDownStreamLimit", ref _ShowDownStreamLimit, value); }
        }

        private Double _RealDownStreamLimit;
        public Double RealDownStreamLimit
        {
            get { return _RealDownStreamLimit; }
            set
            {
                Set("RealDownStreamLimit", ref _RealDownStreamLimit, value);
                // Shown in millions with two decimals: 1234567 displays "1.23".
                ShowDownStreamLimit = (value / 1000000).ToString("F2");
            }
        }

        private String _ShowUpStreamLimit;
        public String ShowUpStreamLimit
        {
            get { return _ShowUpStreamLimit; }
            set { Set("ShowUpStreamLimit", ref _ShowUpStreamLimit, value); }
        }

        private Double _RealUpStreamLimit;
        public Double RealUpStreamLimit
        {
            get { return _RealUpStreamLimit; }
            set
            {
                Set("RealUpStreamLimit", ref _RealUpStreamLimit, value);
                // Same scaling as the download amount.
                ShowUpStreamLimit = (value / 1000000).ToString("F2");
            }
        }

    }
}
