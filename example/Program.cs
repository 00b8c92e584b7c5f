// The shortest host that does the scheduler service's part: log4net to the console, a Quartz
// scheduler given quartz_jobs.xml, started until Ctrl+C.
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using log4net.Config;
using Quartz;
using Quartz.Impl;
using Quartz.Simpl;
using Quartz.Xml;

BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()));
IScheduler scheduler = await new StdSchedulerFactory().GetScheduler();
await new XMLSchedulingDataProcessor(new SimpleTypeLoadHelper())
    .ProcessFileAndScheduleJobs(Path.Combine(AppContext.BaseDirectory, "quartz_jobs.xml"), scheduler);
var stopped = new TaskCompletionSource();
Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stopped.TrySetResult(); };
await scheduler.Start();
await stopped.Task;
await scheduler.Shutdown(true);
