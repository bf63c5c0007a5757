using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Password_Reset.Tests
{
    // Each test starts the SQL Server stand-in on a copy of one of its data files and resets the
    // password from the window, reaching the stand-in through the Instance box's default value.
    public class ResetTests : IDisposable
    {
        static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        readonly Main form = new Main();
        readonly string data = Path.GetTempFileName();
        Process server;

        void Start(string file, Func<string, bool> keep = null)
        {
            File.WriteAllLines(data, File.ReadLines(Path.Combine(Dir, "data", file)).Where(keep ?? (line => true)));
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var instance = form.Controls.Find("txtSQLInstance", true)[0].Text.Split('\\')[1];
            server = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(Dir, "SqlServer.exe")}\" {port} {instance} sa Secret1 \"{data}\"")
                { UseShellExecute = false, RedirectStandardOutput = true });
            server.StandardOutput.ReadLine();
        }

        string[] Apply(string sqlPassword = "Secret1") => MainTests.Click(form, "btnApply", "txtSQLUsername", "sa",
            "txtSQLPassword", sqlPassword, "txtNewPassword", "N3w pass", "txtConfirmPassword", "N3w pass").ToArray();

        // The Administrator's row ends in UserPassword, Salt and Active in every data file.
        void AssertReset()
        {
            var admin = File.ReadLines(data).Single(line => line.StartsWith("Administrator\t")).Split('\t');
            Assert.Equal(form.CreatePasswordHash("N3w pass", admin[admin.Length - 2]), admin[admin.Length - 3]);
            Assert.Equal("1", admin[admin.Length - 1]);
        }

        public void Dispose()
        {
            form.Dispose();
            server?.Kill();
            server?.WaitForExit();
            SqlConnection.ClearAllPools();
            File.Delete(data);
        }

        [Fact]
        public void CurrentLayoutUpdatesAndReactivatesTheAdministratorAccount()
        {
            Start("current.tsv");
            Assert.Equal(new[] { "Password reset Successfully!" }, Apply());
            AssertReset();
            Assert.Contains("1\tAdministrator\t1", File.ReadLines(data));
        }

        [Fact]
        public void CurrentLayoutInsertsAMissingAdministratorAccount()
        {
            Start("current.tsv", line => !line.StartsWith("Administrator\t"));
            Assert.Equal(new[] { "Password reset Successfully!" }, Apply());
            AssertReset();
            Assert.StartsWith("Administrator\t1\tNULL\t2\t", File.ReadLines(data).Single(line => line.StartsWith("Administrator\t")));
        }

        [Fact]
        public void OldLayoutStoresPasswordAndSaltOnTheUserGroup()
        {
            Start("legacy.tsv");
            Assert.Equal(new[] { "Password reset Successfully!" }, Apply());
            AssertReset();
        }

        [Fact]
        public void ReplicationSubscriberIsRefusedAndLeftAsItWas()
        {
            Start("subscriber.tsv");
            var before = File.ReadAllText(data);
            Assert.Equal(new[] { "Password reset is not supported on replication subscribers" }, Apply());
            Assert.Equal(before, File.ReadAllText(data));
        }

        [Fact]
        public void WrongSqlPasswordShowsTheLoginErrorAndChangesNothing()
        {
            Start("current.tsv");
            var before = File.ReadAllText(data);
            // Mono's SqlException adds each error's message to its own, so the text comes twice.
            Assert.StartsWith("Login failed for user 'sa'.", Assert.Single(Apply("wrong")));
            Assert.Equal(before, File.ReadAllText(data));
        }
    }
}
