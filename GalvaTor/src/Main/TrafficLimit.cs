/*
 * Plain holder for an upload and a download limit as 16-bit unsigned values (0 to 65535), both set
 * by the constructor.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;
using System;
using GalvaTor;
using System.Windows;
using GalvaTor.SpeedEngine;
using Newtonsoft.Json.Linq;

namespace GalvaTor.Main
{
    public class TrafficLimit
    {
        public UInt16 UpStreamLimit { get; set; }

        public UInt16 DownStreamLimit { get; set; }

        public TrafficLimit(UInt16 upStreamLimit, UInt16 downStreamLimit)
        {
            UpStreamLimit = upStreamLimit;
            DownStreamLimit = downStreamLimit;
        }
    }
}
