/*
 * Builds a throwaway SQLite history database from Data/schema.sql and checks how the page turns it
 * into its deployment tree. HistoryDb writes an options file that gives the number of deployments
 * to load and DatabasePath=history.db, then points the process-wide CRMIMODULE_OPTIONS variable at
 * it. The page's database connection resolves DatabasePath against the options file's folder, so
 * it opens this same file. The database and options must be in place before a LivePage is made,
 * because the tests read the tree straight after construction. The last test calls the page's
 * private status-folding methods by reflection.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Mono.Data.Sqlite;
using Xunit;

namespace OperationsDeploys.Tests
{
    /// <summary>A deployments database made from schema.sql, and the options that point at it.</summary>
    class HistoryDb : IDisposable
    {
        /// <summary>
        /// Each instance gets a new folder under the test log folder, so instances do not share an
        /// options file or a database.
        /// </summary>
        public readonly string Dir = Path.Combine(PageHelper.LogDir, Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Stays open from the constructor to Dispose, so Run can insert rows while the page reads
        /// the same file.
        /// </summary>
        readonly SqliteConnection connection;

        public HistoryDb(string deploymentsToLoad)
        {
            Directory.CreateDirectory(Dir);
            // The options file comes first; it names history.db in Dir, which is the file opened
            // next.
            Options(deploymentsToLoad);
            // There is no FailIfMissing here, so opening creates history.db; the page's own
            // connection requires the file to exist.
            connection = new SqliteConnection("Data Source=" + Path.Combine(Dir, "history.db"));
            connection.Open();
            // The schema is read from the Data folder beside the test assembly, so it must be
            // copied to the output.
            Run(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "schema.sql")));
        }

        public void Options(string deploymentsToLoad, string more = "")
        {
            string file = Path.Combine(Dir, "options.ini");
            File.WriteAllText(file, "NumberOfDeploymentsToLoad=" + deploymentsToLoad + "\nDatabasePath=history.db\n" + more);
            Environment.SetEnvironmentVariable("CRMIMODULE_OPTIONS", file);
        }

        public void Run(string sql, params object[] values)
        {
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                command.ExecuteNonQuery();
            }
        }

        /// <summary>A deployment with one computer row and its patch rows (name, type, completed).</summary>
        public void Deployment(int id, int scheduled, int type, DateTime started, int taskId, object scansId)
        {
            // scansId may be null for a deployment with no scan; ThreeDeployments links only
            // deployment 2 to a Scans row.
            Run("INSERT INTO Deployments (DeploymentsID, Scheduled, Type, DateStarted, TaskID, ScansID) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                id, scheduled, type, started, taskId, scansId);
        }

        /// <summary>
        /// Error is always NULL. The patches come flat in triples of display name, type and
        /// completed flag, so "KB100", 1, 0, "Tool", 4, 0 inserts two detail rows; the count must
        /// be a multiple of three.
        /// </summary>
        public void Computer(int id, int deploymentsId, string target, int completed, params object[] patches)
        {
            Run("INSERT INTO Deployment (DeploymentID, DeploymentsID, Target, Completed, Error) VALUES (@p0, @p1, @p2, @p3, NULL)",
                id, deploymentsId, target, completed);
            for (int i = 0; i < patches.Length; i += 3)
            {
                Run("INSERT INTO DeploymentDetails (DeploymentID, DisplayName, Type, Completed) VALUES (@p0, @p1, @p2, @p3)",
                    id, patches[i], patches[i + 1], patches[i + 2]);
            }
        }

        /// <summary>
        /// Closes only the connection; the folder, its files and the environment variable stay
        /// behind.
        /// </summary>
        public void Dispose()
        {
            connection.Close();
        }
    }

    public class HistoryTests
    {
        /// <summary>
        /// Every date in the fixture is an offset in days from this one, and the expected texts use
        /// the same DateTime's default string form.
        /// </summary>
        static readonly DateTime First = new DateTime(2026, 12, 10, 10, 0, 0);

        /// <summary>
        /// Three deployments dated First, one day before and two days before, which the tree lists
        /// newest first. Per the expected texts, types 1, 6 and 0 show as Install patches, Auto
        /// Remediation and Custom software, and patch types 1 and 4 show as Patch and App. install.
        /// Deployment 3's computer row has a null target, and no computer node is expected under
        /// it.
        /// </summary>
        internal static HistoryDb ThreeDeployments()
        {
            HistoryDb db = new HistoryDb("20");
            db.Deployment(1, 1, 1, First, 101, null);
            // Completed codes as traced through the expected trees: 2 is Failed to Remediate, 0 is
            // Remediated and 5 is Rescheduled to Remediate; later, 4 is Remediation Incomplete and
            // 1 is Remediated with warnings.
            db.Computer(1, 1, "PC2", 2, "KB100", 1, 0, "Tool", 4, 0);
            db.Computer(2, 1, "PC1", 0, "KB100", 1, 1, "Tool", 4, 1);
            // Session 12 is what the page later sends to the scans module for task 102.
            db.Run("INSERT INTO Scans (ScansID, Session) VALUES (1, 12)");
            db.Deployment(2, 3, 6, First.AddDays(-1), 102, 1);
            db.Computer(3, 2, "PC3", 5, "KB200", 1, 0);
            db.Deployment(3, 1, 1, First.AddDays(-2), 103, null);
            db.Computer(4, 3, null, 2, "KB300", 1, 0);
            return db;
        }

        [Fact]
        public void HistoryLoadsIntoTheTreeAndReloadsOnRefresh()
        {
            using (HistoryDb db = ThreeDeployments())
            {
                using (LivePage live = new LivePage())
                {
                    // Computers keep the order of their rows, so PC2 comes before PC1. Task 101 is
                    // Failed because PC2 failed, even though PC1 succeeded. PC2's unfinished
                    // patches show Failed, while PC3's patch, on a rescheduled computer, shows
                    // Pending.
                    Assert.Equal(
                        "Install patches - " + First + " - Failed\n" +
                        "  PC2 (Failed to Remediate)\n" +
                        "    PatchKB100\n      Failed\n" +
                        "    App. installTool\n      Failed\n" +
                        "  PC1 (Remediated)\n" +
                        "    PatchKB100\n      Completed\n" +
                        "    App. installTool\n      Completed\n" +
                        "Auto Remediation - " + First.AddDays(-1) + " - Incomplete\n" +
                        "  Download Errors\n" +
                        "  PC3 (Rescheduled to Remediate)\n" +
                        "    PatchKB200\n      Pending\n" +
                        "Install patches - " + First.AddDays(-2) + " - Failed\n",
                        live.Tree());

                    // Lowering the count to 2 and adding a newer deployment means the reload must
                    // drop the two oldest tasks and put 104 first.
                    db.Options("2");
                    db.Deployment(4, 1, 0, First.AddDays(1), 104, null);
                    db.Computer(5, 4, "PC4", 4, "Setup", 4, 0);
                    db.Computer(6, 4, "PC5", 1, "Setup", 4, 1);
                    // Runs on the page's thread, since the reload rebuilds the tree control.
                    live.Do(() => live.Page.OnRequest("idOperations", "Refresh"));
                    Assert.Equal(
                        "Custom software - " + First.AddDays(1) + " - Incomplete\n" +
                        "  PC4 (Remediation Incomplete)\n" +
                        "    App. installSetup\n      Pending\n" +
                        "  PC5 (Remediated but had warnings. View computer details to display list of warnings)\n" +
                        "    App. installSetup\n      Completed\n" +
                        "Install patches - " + First + " - Failed\n",
                        live.Tree().Substring(0, live.Tree().IndexOf("  PC2")));
                    // Exactly two top-level nodes confirm that the count of 2 took effect.
                    Assert.Equal(2, live.Do(() => PageHelper.Field<TreeView>(live.Page, "treeViewDeploy").Nodes.Count));

                    // Only PC4 is still running; its live result ends the task with PC5's warnings.
                    live.Send("type=3", "task=104", "computer=PC4", "icon=-1", "status=Remediated");
                    // Task 104 is still node 0; only the status text after the date changes.
                    Assert.Equal("Custom software - " + First.AddDays(1) + " - Completed but Warnings", live.Task(0).Text);
                }
            }
        }

        [Fact]
        public void NonNumericDeploymentCountLeavesTheTreeEmptyAndLogsTheError()
        {
            using (HistoryDb db = ThreeDeployments())
            {
                // Set before the page is built, so its first load already reads the bad count.
                db.Options("many");
                using (LivePage live = new LivePage())
                {
                    Assert.Equal("", live.Tree());
                    // The tree stays empty rather than falling back to another count, and the
                    // parse failure reaches the dashboard log with its caller as prefix.
                    Assert.Contains("SchedDeploys.LoadOldDeployTasksFromDB: Exception caught: Input string was not in a correct format.",
                        PageHelper.Log("lanss_v9_dashboard.csv"));
                }
            }
        }

        [Fact]
        public void StatusFoldingFollowsTheOrderOfComputerRowsAndKeepsCompletedPatches()
        {
            // Both methods are private static members of SchedDeploys, reached by name through
            // reflection; the arguments go in the order computer status, then the task status so
            // far.
            Func<CompDeployStatus, DeploymentTaskStatus, DeploymentTaskStatus> fold = (comp, task) =>
                (DeploymentTaskStatus)PageHelper.Call(typeof(SchedDeploys), "UpdateDeployTaskStatus", comp, task);
            // A computer that completes with errors downgrades Done to DoneWithErrors but leaves
            // Failed as it is, and a timeout lowers DoneWithErrors to Failed.
            Assert.Equal(DeploymentTaskStatus.DoneWithErrors, fold(CompDeployStatus.CompletedErrors, DeploymentTaskStatus.Done));
            Assert.Equal(DeploymentTaskStatus.Failed, fold(CompDeployStatus.CompletedErrors, DeploymentTaskStatus.Failed));
            Assert.Equal(DeploymentTaskStatus.Failed, fold(CompDeployStatus.TimedOut, DeploymentTaskStatus.DoneWithErrors));
            // A later Incomplete or Rescheduled row overrides an earlier Failed.
            Assert.Equal(DeploymentTaskStatus.Incomplete, fold(CompDeployStatus.Rescheduled, DeploymentTaskStatus.Failed));
            // A later Completed row does not lift a task back out of Failed.
            Assert.Equal(DeploymentTaskStatus.Failed, fold(CompDeployStatus.Completed, DeploymentTaskStatus.Failed));

            // The arguments are computer status, patch status and icon index; the results are read
            // back from the same array, so the last two act as outputs.
            object[] args = { CompDeployStatus.Failed, PatchStatus.Completed, 9 };
            PageHelper.Call(typeof(SchedDeploys), "UpdatePatchStatusFromCompStatus", args);
            // A failed computer leaves an already Completed patch, and its icon 9, untouched.
            Assert.Equal(new object[] { CompDeployStatus.Failed, PatchStatus.Completed, 9 }, args);
            args = new object[] { CompDeployStatus.Incomplete, PatchStatus.Failed, 9 };
            PageHelper.Call(typeof(SchedDeploys), "UpdatePatchStatusFromCompStatus", args);
            // An incomplete computer turns a Failed patch back into Pending, with the pending
            // icon.
            Assert.Equal(new object[] { CompDeployStatus.Incomplete, PatchStatus.Pending, (int)IconIndices.PendingPatch }, args);
            args = new object[] { CompDeployStatus.TimedOut, PatchStatus.Pending, 9 };
            PageHelper.Call(typeof(SchedDeploys), "UpdatePatchStatusFromCompStatus", args);
            // A timed-out computer turns a Pending patch into Failed, with the failed icon.
            Assert.Equal(new object[] { CompDeployStatus.TimedOut, PatchStatus.Failed, (int)IconIndices.FailedPatch }, args);
        }
    }
}
