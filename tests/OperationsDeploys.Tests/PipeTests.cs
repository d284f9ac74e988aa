/*
 * Drives the scheduled-deployments page through LivePage by sending messages made of key=value
 * fields, then checks the tree text, the printed calls and the dashboard log. Send returns the
 * page's numeric answer. Answer clicks a prompt button and returns the prompt text. Static helpers
 * of SchedDeploys are called directly through PageHelper.Call. Each test disposes its page, and
 * its HistoryDb where it makes one, through using blocks.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace OperationsDeploys.Tests
{
    public class PipeTests
    {
        [Fact]
        public void LiveDeploymentIsFollowedThroughThePipe()
        {
            using (HistoryDb db = new HistoryDb("20"))
            using (LivePage live = new LivePage())
            {
                // The same message answers 1 the first time and 0 the second, so the page keeps
                // state between messages.
                Assert.Equal(1, live.Send("type=6"));
                Assert.Equal(0, live.Send("type=6"));

                // The expected time uses the current culture, matching the page's own formatting
                // of the time field.
                string time = new DateTime(2026, 12, 14, 10, 15, 0).ToString();
                string[] task = { "type=1", "task=7", "tasktype=1", "time=20261214101500", "caption=Patch KB100", "detail=Downloading" };
                live.Send(Concat(task, "computer=PC1"));
                live.Send(Concat(task, "computer=PC2"));
                // PC2 is sent twice but the expected tree shows it once, so a repeated computer
                // adds no second node.
                live.Send(Concat(task, "computer=PC2"));
                Assert.Equal(
                    "Install patches - " + time + " - Deploying.\n" +
                    "  Status: Downloading\n" +
                    "  PC1\n    Patch KB100\n      Pending\n" +
                    "  PC2\n    Patch KB100\n      Pending\n", live.Tree());

                // This marks PC1's patch Completed in the final tree.
                live.Send("type=7", "task=7", "computer=PC1", "index=1");
                live.Send("type=3", "task=7", "computer=PC1", "icon=-1", "status=Remediated");
                // With PC2 still unreported, the root stays in Deploying.
                Assert.Contains("Install patches - " + time + " - Deploying.", live.Tree());
                live.Send("type=3", "task=7", "computer=PC2", "icon=-3", "status=Failed");
                // This adds the Download Errors node, and PC2's Failed status turns the root to
                // Failed.
                live.Send("type=9", "task=7");
                live.Send("type=8", "session=12");
                Assert.Equal(
                    "Install patches - " + time + " - Failed\n" +
                    "  Download Errors\n" +
                    "  PC1 (Remediated)\n    Patch KB100\n      Completed\n" +
                    "  PC2 (Failed)\n    Patch KB100\n      Failed\n", live.Tree());
                // The session from the type=8 message appears as the first link argument, and 0 as
                // the second.
                Assert.Contains("target=idOperationsScans method=remediationlink activate=False args=[12, 0]", live.Printed());
                Assert.Contains("No Action required notification recevieved for SS ID: 12.\"", PageHelper.Log("lanss_v9_dashboard.csv"));

                // A status for a task the tree doesn't have reloads it from the (empty) database.
                live.Send("type=3", "task=99", "computer=PC1", "icon=-1");
                Assert.Equal("", live.Tree());
            }
        }

        [Fact]
        public void CancelMarksTheSelectedTaskAndTheServiceQuestionCompletesIt()
        {
            using (LivePage live = new LivePage())
            {
                live.Send("type=1", "task=8", "tasktype=0", "time=20261214101500", "computer=PC1", "caption=App. install Tool");
                live.Send("type=1", "task=9", "tasktype=0", "time=20261214111500", "computer=PC1", "caption=App. install Tool");
                live.Send("type=3", "task=9", "computer=PC1", "icon=-1", "status=Remediated");
                // Both controls are read through Do so the test holds them for later clicks and
                // selections.
                LinkLabel cancel = live.Do(() => PageHelper.Field<LinkLabel>(live.Page, "actionCancelSelected"));
                TreeView tree = live.Do(() => PageHelper.Field<TreeView>(live.Page, "treeViewDeploy"));
                // OnLinkClicked is protected, so the click is raised through reflection using the
                // label's first link.
                Action click = () => PageHelper.Call(cancel, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(cancel.Links[0]));

                Assert.Contains("Select a task first!", live.Answer(click, "OK"));
                // A node below a task root gets an OK message rather than the cancel question.
                live.Do(() => tree.SelectedNode = live.Task(0).Nodes[0]);
                Assert.Contains("Selection completed.", live.Answer(click, "OK"));

                live.Do(() => tree.SelectedNode = live.Task(1));
                Assert.Contains("Are you sure you want to cancel the remediation?", live.Answer(click, "Yes"));
                // Answering Yes leaves the task only in Canceling until a cancel reply arrives.
                Assert.EndsWith(" - Canceling...", live.Task(1).Text);
                // Only the cancel=8 reply answers -1 and finishes the cancel; a repeat then
                // answers 0.
                Assert.Equal(0, live.Send("type=4", "cancel=9"));
                Assert.Equal(-1, live.Send("type=4", "cancel=8"));
                Assert.EndsWith(" - Canceled", live.Task(1).Text);
                Assert.Equal(0, live.Send("type=4", "cancel=8"));
            }
        }

        [Fact]
        public void LiveMessagesReachTheRightNodesAndSendEachLinkOnce()
        {
            using (HistoryDb db = new HistoryDb("20"))
            using (LivePage live = new LivePage())
            {
                // A task first reported with no computer or detail still takes the next ones.
                live.Send("type=1", "task=20", "tasktype=1", "time=20261214101500");
                live.Send("type=1", "task=20", "tasktype=1", "time=20261214101500", "computer=PC1", "caption=Patch KB1");
                live.Send("type=1", "task=20", "tasktype=1", "time=20261214101500", "computer=PC10", "caption=Patch KB1");
                // Only PC1's patch is marked Completed, not PC10's, so computer names must match
                // exactly rather than by prefix.
                live.Send("type=7", "task=20", "computer=PC1", "index=1");
                Assert.EndsWith(
                    "  PC1\n    Patch KB1\n      Completed\n" +
                    "  PC10\n    Patch KB1\n      Pending\n", live.Tree());
                live.Send("type=1", "task=21", "tasktype=1", "time=20261214101500");
                live.Send("type=9", "task=21");
                // A task with no computer stays Scheduled after type=9 and still gets its Download
                // Errors node.
                Assert.StartsWith("Install patches - " + new DateTime(2026, 12, 14, 10, 15, 0) + " - Scheduled.\n  Download Errors\n", live.Tree());

                live.Send("type=1", "task=22", "tasktype=6", "time=20261214101500", "computer=PC1", "session=12");
                // Session 0 must print no link, as checked below.
                live.Send("type=1", "task=23", "tasktype=6", "time=20261214101500", "computer=PC1", "session=0");
                string output = live.Printed();
                // Splitting on the text and subtracting one counts its occurrences: "a X b X"
                // splits into three parts, meaning two links.
                Assert.Equal(1, output.Split(new[] { "method=remediationlink activate=False args=[12, 22]" }, StringSplitOptions.None).Length - 1);
                Assert.DoesNotContain("args=[0, 23]", output);
                Assert.Contains("Task status: , Task ss id: 12\"", PageHelper.Log("lanss_v9_dashboard.csv"));
            }
        }

        [Fact]
        public void CancelAnswersForATaskWithADownloadErrorsNode()
        {
            using (LivePage live = new LivePage())
            {
                // The Download Errors node added by type=9 must not keep the task from canceling.
                live.Send("type=1", "task=30", "tasktype=1", "time=20261214101500", "computer=PC1", "caption=Patch KB1");
                live.Send("type=9", "task=30");
                LinkLabel cancel = live.Do(() => PageHelper.Field<LinkLabel>(live.Page, "actionCancelSelected"));
                live.Do(() => PageHelper.Field<TreeView>(live.Page, "treeViewDeploy").SelectedNode = live.Task(0));
                live.Answer(() => PageHelper.Call(cancel, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(cancel.Links[0])), "Yes");
                Assert.Equal(-1, live.Send("type=4", "cancel=30"));
                Assert.EndsWith(" - Canceled", live.Task(0).Text);
            }
        }

        /// <summary>
        /// Returns a copy with one more field at the end, leaving the shared array unchanged for
        /// the next call.
        /// </summary>
        static string[] Concat(string[] fields, string field)
        {
            string[] all = new string[fields.Length + 1];
            fields.CopyTo(all, 0);
            all[fields.Length] = field;
            return all;
        }

        [Fact]
        public void PipeFieldsAndFinalStatusFollowTheirRules()
        {
            // Folds one computer's icon status into the task status. A completed icon keeps
            // DoneWithErrors but lifts Incomplete to Done. With errors, it lowers Done to
            // DoneWithErrors but leaves Failed. A timeout forces Failed, and an unknown icon value
            // leaves the status as it was.
            Func<DeploymentTaskIconStatus, DeploymentTaskStatus, DeploymentTaskStatus> fold = (status, task) =>
                (DeploymentTaskStatus)PageHelper.Call(typeof(SchedDeploys), "GetDtStatusToBeSet", status, task);
            Assert.Equal(DeploymentTaskStatus.DoneWithErrors, fold(DeploymentTaskIconStatus.Completed, DeploymentTaskStatus.DoneWithErrors));
            Assert.Equal(DeploymentTaskStatus.Done, fold(DeploymentTaskIconStatus.Completed, DeploymentTaskStatus.Incomplete));
            Assert.Equal(DeploymentTaskStatus.DoneWithErrors, fold(DeploymentTaskIconStatus.CompletedWithErrors, DeploymentTaskStatus.Done));
            Assert.Equal(DeploymentTaskStatus.Failed, fold(DeploymentTaskIconStatus.CompletedWithErrors, DeploymentTaskStatus.Failed));
            Assert.Equal(DeploymentTaskStatus.Failed, fold(DeploymentTaskIconStatus.TimedOut, DeploymentTaskStatus.DoneWithErrors));
            Assert.Equal(DeploymentTaskStatus.Done, fold((DeploymentTaskIconStatus)(-9), DeploymentTaskStatus.Done));

            // Uninstall captions get uninstall icons, and captions of other kinds such as "Driver"
            // give -1.
            Func<string, int> icon = caption => (int)PageHelper.Call(typeof(SchedDeploys), "GetPatchIconFromTypeString", caption);
            Assert.Equal((int)IconIndices.PatchNameUninst, icon("Patch uninstall KB1"));
            Assert.Equal((int)IconIndices.PatchNameDepl, icon("Patch KB1"));
            Assert.Equal((int)IconIndices.PatchNameCustomUninst, icon("App. uninstall Tool"));
            Assert.Equal(-1, icon("Driver"));

            // Trailing NUL characters are removed, and a string without them comes back unchanged.
            Assert.Equal("PC1", PageHelper.Call(typeof(SchedDeploys), "FixStringFromEncoder", "PC1\0\0\0"));
            Assert.Equal("PC1", PageHelper.Call(typeof(SchedDeploys), "FixStringFromEncoder", "PC1"));

            // Only the first fourteen digits are read as the time, and a string too short to hold
            // them is returned as it was.
            Assert.Equal(new DateTime(2026, 12, 14, 10, 15, 0).ToString(), PageHelper.Call(typeof(SchedDeploys), "FormatTimeString", "20261214101500xyz"));
            Assert.Equal("2026121", PageHelper.Call(typeof(SchedDeploys), "FormatTimeString", "2026121"));
        }
    }
}
