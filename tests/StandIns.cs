using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Quartz;
using Quartz.Impl;
using Quartz.Listener;
using Xunit;

namespace JobPingTaiWork.Tests
{
    /// <summary>
    /// Starts stubs/sqlserver.py (with sql/schema.sql) and stubs/tracking.py on free ports for the
    /// tests of one collection, and fires jobs through a Quartz scheduler as the host does.
    /// </summary>
    public sealed class StandIns : IDisposable
    {
        private readonly List<Process> processes = new List<Process>();
        private readonly string folder = Path.Combine(Path.GetTempPath(), "wlxx-tests-" + Guid.NewGuid().ToString("N"));
        private readonly int sqlPort;

        public string TrackingData { get; }
        public string ReqUrl { get; }

        public StandIns()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "sql", "schema.sql")))
                root = Path.GetDirectoryName(root);
            Directory.CreateDirectory(folder);
            TrackingData = Path.Combine(folder, "tracking.json");
            // The tracking script starts with an empty map until a test writes records into this
            // file.
            File.WriteAllText(TrackingData, "{}");

            // The SQL script is given the temporary folder as --data and the schema path.
            sqlPort = Start(root, "stubs/sqlserver.py", "--data", folder, Path.Combine(root, "sql", "schema.sql"));
            ReqUrl = "http://127.0.0.1:" + Start(root, "stubs/tracking.py", TrackingData) + "/";
        }

        private int Start(string root, string script, params string[] arguments)
        {
            // Binding port 0 lets the system pick a free port. The listener is then stopped so the
            // script can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var info = new ProcessStartInfo("python3") { RedirectStandardOutput = true, RedirectStandardError = true };
            info.ArgumentList.Add(Path.Combine(root, script));
            info.ArgumentList.Add("--port");
            info.ArgumentList.Add(port.ToString());
            foreach (string argument in arguments)
                info.ArgumentList.Add(argument);
            Process process = Process.Start(info);
            processes.Add(process);
            // Output and error are read asynchronously so the child never blocks on a full pipe.
            // No handler is attached, so the lines are dropped.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // Tries to connect up to 100 times, 100 ms apart (about 10 s), until the script
            // accepts. A refused connection throws SocketException and leads to another wait.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                        return port;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException(script + " did not start");
        }

        /// <summary>
        /// A connection string to a database of its own, made from sql/schema.sql.
        /// </summary>
        public string NewDatabase()
        {
            // Each call names a new catalog from a GUID, so no two tests share rows.
            return "Data Source=127.0.0.1," + sqlPort + ";Initial Catalog=t" + Guid.NewGuid().ToString("N")
                + ";User ID=sa;Password=x";
        }

        public static async Task Fire<TJob>(IDictionary<string, object> data) where TJob : IJob
        {
            // StdSchedulerFactory hands back an existing scheduler with the same instance name, so
            // a fresh name gives each call its own scheduler.
            var factory = new StdSchedulerFactory(new System.Collections.Specialized.NameValueCollection
            {
                ["quartz.scheduler.instanceName"] = Guid.NewGuid().ToString("N")
            });
            IScheduler scheduler = await factory.GetScheduler();
            var listener = new DoneListener();
            scheduler.ListenerManager.AddJobListener(listener);
            // A trigger that starts now and has no repeat runs the job once with the given data.
            await scheduler.ScheduleJob(JobBuilder.Create<TJob>().UsingJobData(new JobDataMap(data)).Build(),
                TriggerBuilder.Create().StartNow().Build());
            await scheduler.Start();
            // Waits at most 60 s; on timeout WaitAsync throws and the test fails. Shutdown(true)
            // then waits for the running job to finish.
            await listener.Done.Task.WaitAsync(TimeSpan.FromSeconds(60));
            await scheduler.Shutdown(true);
        }

        private class DoneListener : JobListenerSupport
        {
            public TaskCompletionSource<bool> Done { get; } = new TaskCompletionSource<bool>();

            public override string Name => "done";

            public override Task JobWasExecuted(IJobExecutionContext context, JobExecutionException jobException,
                CancellationToken cancellationToken = default)
            {
                // Quartz calls this after each run whether or not the job threw, so Fire also
                // returns for jobs that fail.
                Done.TrySetResult(true);
                return Task.CompletedTask;
            }
        }

        public void Dispose()
        {
            foreach (Process process in processes)
            {
                // Kill(true) also ends any processes the script started.
                process.Kill(true);
                process.WaitForExit();
            }
            Directory.Delete(folder, true);
        }
    }

    [CollectionDefinition("stand-ins")]
    public class StandInsCollection : ICollectionFixture<StandIns>
    {
    }
}
