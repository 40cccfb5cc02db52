/*
 * Once per process, starts a background task that fetches a server list of programs and warns the
 * user about each one that is currently running. The task skips a program whose name appears in a
 * local text file, one name per line. That file is seeded with the main process name when it does
 * not exist. When the user ticks the dialog's checkbox, the program's name is appended to the file
 * and to the in-memory list. Failures are swallowed: a failure in one entry skips only that entry,
 * while a failure outside the per-entry block ends the whole check silently.
 */
using GalaSoft.MvvmLight.Messaging;
using GalvaTor.Logs;
using GalvaTor.MessageBox;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace GalvaTor.Main
{
    public class FightProccessService
    {
        private static readonly object lockHelper = new object();
        private static Boolean isFirst = false;

        public static void Working()
        {
            // Double-checked flag: only the first call that sets isFirst goes on to start the
            // task, and every later call returns at once.
            if (isFirst == false){
                lock (lockHelper){
                    if (isFirst == false) {
                        isFirst = true;
                    } else { return; }
                }
            }
            else { return; }

            Task.Factory.StartNew(() =>
            {

                //延时是为了主界面的弹窗
                Thread.Sleep(1000);

                #region 竞争产品配置
                try
                {
                    JToken fight_proccess_data = WebApi.FightProccess();
                    //写本地text列表的硬代码
                    if (!File.Exists(Default.ProccessName.NO_TIPS_FILE_NAME))
                    {
                        // The file is only created when missing, so names appended in earlier runs
                        // survive restarts.
                        File.AppendAllText(Default.ProccessName.NO_TIPS_FILE_NAME, 
                            string.Format("{0}\r\n", Default.UserConf.MainProccessName));
                    }

                    // The file is read once per run. Later suppressions are added both here and to
                    // the file, so a repeated name further down the server list is skipped in the
                    // same run.
                    List<String> no_tips_processes = new List<String>(File.ReadAllLines(Default.ProccessName.NO_TIPS_FILE_NAME));

                    // If "data" is missing or is not an array, the cast yields null and the
                    // foreach throws. The outer catch then ends the check.
                    foreach (JToken item in fight_proccess_data["data"] as JArray)
                    {
                        //提取进程名
                        String progressName = Regex.Replace(item["course"].ToString(), @"\.exe", "", RegexOptions.IgnoreCase);

                        //不需要提示的进程
                        if (no_tips_processes.Exists(p => String.Equals(p, progressName, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            continue;
                        }

                        //检测进程是否在，若在则提示
                        List<Process> processes = new List<Process>(Process.GetProcesses());
                        // A fresh process snapshot is taken for each entry and names are compared
                        // ignoring case.
                        if (processes.Exists(p => String.Equals(p.ProcessName,progressName,StringComparison.InvariantCultureIgnoreCase)))
                        {
                            // Any exception while building or showing this entry's dialog, such as
                            // a missing "buttons" array, skips only this entry.
                            try{
                                //构建弹窗
                                JArray btn_array = item["buttons"] as JArray;
                                MsgButton right_button = null;
                                MsgButton left_button = null;

                                foreach (JToken btn in btn_array)
                                {
                                    String action = btn["action"].ToString();
                                    String text = btn["text"].ToString();
                                    String link = null;
                                    if (btn["url"] != null)
                                    {
                                        link = btn["url"].ToString();
                                    }

                                    // The first button becomes the right one. Each later button
                                    // replaces the left one, so with three buttons the second is
                                    // not kept.
                                    if (right_button == null){
                                        right_button = new MsgButton(action, text, link);
                                    }
                                    else{
                                        left_button = new MsgButton(action, text, link);
                                    }
                                }

                                // Absent fields become empty strings. MsgBoxModel replaces a blank
                                // title with its default hint title.
                                String title = String.Empty;
                                String content = String.Empty;
                                String course = String.Empty;
                                if (item["title"] != null) { title = item["title"].ToString(); }
                                if (item["content"] != null) { content = item["content"].ToString(); }
                                if (item["course"] != null) { course = item["course"].ToString(); }

                                MsgBoxModel msgBoxModel = new MsgBoxModel(content, title, right_button, left_button, course);
                                MsgBox.Show(msgBoxModel);

                                //是否在本地中保存文件
                                if (msgBoxModel.IsChecked == true)
                                {                                  
                                    // IsChecked is read once Show returns. A suppressed name then
                                    // counts for the rest of this loop and for later runs.
                                    no_tips_processes.Add(progressName);
                                    File.AppendAllText(Default.ProccessName.NO_TIPS_FILE_NAME, progressName + "\r\n");
                                }

                            }catch{}                                                     
                        }          
                    }
                }
                catch { } 
                #endregion
                           
            });

        }
    }
}
