/*
 * Runs a Windows service whose only work is a background thread that logs a running count and the
 * current time every five seconds. OnStart calls LogBuilder.Start, which creates that thread and
 * registers it by name in the shared static dictWorkThread. OnPause, OnContinue and OnStop walk
 * the same dictionary to suspend, resume or abort each registered thread. ProjectInstaller gives
 * its installer base class the same service name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.ServiceProcess;
using System.Diagnostics;
using System.Threading;

using DotNet.Common;
using DotNet.Common.Util;
using DotNet.Common.WinSvcInstaller;

namespace SimpleWinService
{
    public partial class SimpleLogService : ServiceBase
    {
        public SimpleLogService()
        {
            InitializeComponent();
            // Replaces the "Service1" name set by InitializeComponent, so it has to come after
            // that call; ProjectInstaller uses the same string.
            ServiceName = "SimpleLogService";
            // Without CanPauseAndContinue the service control manager would never call OnPause or
            // OnContinue.
            CanPauseAndContinue = true;
            CanHandleSessionChangeEvent = true;
            CanShutdown = true;
            CanStop = true;
        }

        protected override void OnStart(string[] args)
        {
            Logger.AppendLog("服务启动", LogBuilder.logDir);
            LogBuilder.Start();
        }
        protected override void OnStop()
        {
            try
            {
                // dictWorkThread stays null until Start has run, so a stop before that only
                // reaches base.OnStop through the finally block.
                if (LogBuilder.dictWorkThread == null)
                    return;

                foreach (var item in LogBuilder.dictWorkThread)
                {
                    if (item.Value != null)
                    {
                        // Abort raises ThreadAbortException in the worker; on a thread suspended by
                        // OnPause it throws instead, and the abort takes effect once it is resumed.
                        try
                        {
                            item.Value.Abort(); //终止线程
                        }
                        catch (ThreadStateException)
                        {
                            item.Value.Resume();
                        }
                        // Abort does not wait for the thread to end, so this entry is written as
                        // soon as the abort is requested.
                        Logger.AppendLog(string.Format("{0}线程已经终止", item.Value.Name), LogBuilder.logDir);
                    }
                }
            }
            finally
            {
                base.OnStop();
            }
        }

        protected override void OnPause()
        {
            try
            {
                if (LogBuilder.dictWorkThread == null)
                    return;

                foreach (var item in LogBuilder.dictWorkThread)
                {
                    // IsAlive skips threads that have already ended or were never started.
                    if (item.Value != null && item.Value.IsAlive)
                    {
                        // 如果线程已处于请求暂停或暂停状态那么就不要suspend了；
                        if ((item.Value.ThreadState & (System.Threading.ThreadState.SuspendRequested | System.Threading.ThreadState.Suspended)) > 0)
                        {
                            Logger.AppendLog("线程暂停!" + item.Value.ThreadState, LogBuilder.logDir);
                        }
                        else
                        {
                            item.Value.Suspend();   //暂停线程
                            Logger.AppendLog(string.Format("{0}线程已经暂停工作", item.Value.Name), LogBuilder.logDir);
                        }
                    }
                }
            }
            finally
            {
                base.OnPause();
            }
        }
        protected override void OnContinue()
        {
            #region 继续
            try
            {
                if (LogBuilder.dictWorkThread == null)
                    return;

                foreach (var item in LogBuilder.dictWorkThread)
                {
                    // Resume throws ThreadStateException on a thread that is not suspended, so
                    // only threads in a suspend state are resumed.
                    if (item.Value != null && item.Value.IsAlive
                        && (item.Value.ThreadState & (System.Threading.ThreadState.SuspendRequested | System.Threading.ThreadState.Suspended)) != 0)
                    {
                        item.Value.Resume();   //恢复线程
                        Logger.AppendLog(string.Format("{0}线程已经开始继续工作", item.Value.Name), LogBuilder.logDir);
                    }
                }
            }
            finally
            {
                base.OnContinue();
            }
            #endregion
        }
    }

    [RunInstaller(true)]
    public class ProjectInstaller : DynamicInstaller
    {
        private System.ComponentModel.IContainer components;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only the name is set, so components stays null and Dispose reaches only base.Dispose.
        /// </summary>
        private void InitializeComponent()
        {
            base.ServiceName = "SimpleLogService";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    public class LogBuilder
    {
        public static readonly string logDir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log");

        /// <summary>
        /// Null until Start runs, which is why every service handler checks for null first.
        /// </summary>
        public static IDictionary<string, Thread> dictWorkThread = null;

        private static long totalCount = 0;     //计数

        private static Thread workThread = null;

        public static void Start()
        {
            // Each call makes a new dictionary, so Add never meets a duplicate name.
            dictWorkThread = new Dictionary<string, Thread>();
            //工作线程

            workThread = new Thread(Work);
            // A background thread does not keep the process alive after the service ends.
            workThread.IsBackground = true;
            string name = "logger_worker_thread";

            workThread.Name = name;
            dictWorkThread.Add(name, workThread);
                             
            workThread.Start();

        }
        /// <summary>
        /// 工作线程
        /// </summary>
        static void Work()
        {
            // The loop never exits by itself; it ends only through Abort in OnStop or when the
            // process ends.
            while (true)
            {
                // The first pass writes count 1 right after the thread starts. Each later count
                // follows a five-second sleep plus the time the two log calls take.
                totalCount += 1;
                Logger.AppendLog(string.Format("第{0}次记录时间:", totalCount), logDir);
                Logger.AppendLog(DateTime.Now.ToString(), logDir);

                Thread.Sleep(5000);
            }
        }
    }
}
