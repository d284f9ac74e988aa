/*
 * Drives the page through its user-facing paths on its UI thread via LivePage: link clicks,
 * context menus, tree selection, mouse events and OnRequest calls from other modules. The helpers
 * reach private fields by name and raise protected handlers such as OnLinkClicked and OnOpening by
 * reflection, so the page's own event handlers run as if a user acted. Results are read from
 * enabled states, the tree, the framework requests the page printed and the dashboard log. The
 * learn-more test also reads a file that a started script writes. Each page is disposed before its
 * database.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace OperationsDeploys.Tests
{
    /// <summary>The page's links, menus and requests, on the history of HistoryTests.ThreeDeployments:
    /// task 0 installs patches (101), task 1 is an auto-remediation (102, scan session 12) with
    /// download errors, task 2 has no target (103).</summary>
    public class PageActionTests
    {
        /// <summary>
        /// Fields are read on the page's thread, because the controls belong to it.
        /// </summary>
        static T Get<T>(LivePage live, string name)
        {
            return live.Do(() => PageHelper.Field<T>(live.Page, name));
        }

        static void Click(LivePage live, string link)
        {
            LinkLabel label = Get<LinkLabel>(live, link);
            // Raising OnLinkClicked with the label's first link runs the LinkClicked handlers as a
            // real click would.
            live.Do(() => PageHelper.Call(label, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(label.Links[0])));
        }

        /// <summary>Opens the context menu as a right click does, then clicks the item.</summary>
        static void Menu(LivePage live, string menu, string item)
        {
            ContextMenuStrip strip = Get<ContextMenuStrip>(live, menu);
            // OnOpening goes first so the page's opening handler sets the items' enabled states,
            // as it does before a right-click menu shows; the tests later read those states.
            live.Do(() => PageHelper.Call(strip, "OnOpening", new CancelEventArgs()));
            live.Do(() => { PageHelper.Field<ToolStripMenuItem>(live.Page, item).PerformClick(); return 0; });
        }

        static void Select(LivePage live, TreeNode node)
        {
            // Assigning SelectedNode raises the tree's selection events, through which the page
            // updates its actions.
            live.Do(() => Get<TreeView>(live, "treeViewDeploy").SelectedNode = node);
        }

        static bool Enabled(LivePage live, string control)
        {
            // Menu items are ToolStripItems, not Controls, so the field's kind is checked before
            // Enabled is read.
            return live.Do(() => PageHelper.Field<Component>(live.Page, control) is Control
                ? PageHelper.Field<Control>(live.Page, control).Enabled
                : PageHelper.Field<ToolStripItem>(live.Page, control).Enabled);
        }

        [Fact]
        public void GoToAssociatedScanAsksTheScansModuleForTheTasksSession()
        {
            using (HistoryDb db = HistoryTests.ThreeDeployments())
            using (LivePage live = new LivePage())
            {
                // Task 0, deployment 101, has no scan session, so the go-to-scan action is off.
                Select(live, live.Task(0));
                Assert.False(Enabled(live, "actionGoToScheduledScan"));
                // Node 0 of task 1 is Download Errors, so node 1 is PC3; selecting a computer node
                // enables the action for its task's session.
                Select(live, live.Task(1).Nodes[1]);
                Assert.True(Enabled(live, "actionGoToScheduledScan"));
                Click(live, "actionGoToScheduledScan");
                Menu(live, "contextMenuDeploy", "goToAssociatedScheduledScanToolStripMenuItem");
                Assert.True(Enabled(live, "goToAssociatedScheduledScanToolStripMenuItem"));
                // The link and the menu item each send selectscan with session 12. Splitting on
                // the request text yields one more piece than there are matches, so 2 means
                // exactly two requests.
                Assert.Equal(2, live.Printed().Split(new[] { "target=idOperationsScans method=selectscan activate=True args=[12]" }, StringSplitOptions.None).Length - 1);
            }
        }

        [Fact]
        public void ExpandAndCollapseFollowTheSelection()
        {
            using (HistoryDb db = HistoryTests.ThreeDeployments())
            using (LivePage live = new LivePage())
            {
                TreeNode task = live.Task(0);
                Select(live, task);
                Assert.True(Enabled(live, "actionExpand"));
                Assert.False(Enabled(live, "actionCollapse"));
                // Expand opens the task and its computers, so the first computer node is expanded
                // too.
                Click(live, "actionExpand");
                Assert.True(live.Do(() => task.IsExpanded && task.Nodes[0].IsExpanded));
                Assert.True(Enabled(live, "actionCollapse"));

                Menu(live, "contextMenuDeploy", "mniCollapse");
                Assert.False(live.Do(() => task.IsExpanded));
                // The menu items still hold the states set when the menu opened, while the task
                // was expanded, whereas the link's state follows the collapse at once.
                Assert.True(Enabled(live, "mniCollapse"));
                Assert.False(Enabled(live, "mniExpand"));
                Assert.True(Enabled(live, "actionExpand"));

                // Expand all and collapse all act on every task, not only the selected one.
                Click(live, "actionExpandAll");
                Assert.True(live.Do(() => live.Task(1).IsExpanded && task.IsExpanded));
                Menu(live, "contextMenuDeploy", "collapseAllToolStripMenuItem");
                Assert.False(live.Do(() => live.Task(1).IsExpanded || task.IsExpanded));
                Menu(live, "contextMenuDeploy", "expandAllToolStripMenuItem");
                Assert.True(live.Do(() => live.Task(1).IsExpanded));
                Click(live, "actionCollapseAll");
                Assert.False(live.Do(() => live.Task(1).IsExpanded));
            }
        }

        [Fact]
        public void ActionsAreEnabledFromTheSelectedTask()
        {
            using (HistoryDb db = HistoryTests.ThreeDeployments())
            using (LivePage live = new LivePage())
            {
                // A live type 1 message adds task 8 as a scheduled deployment. The test expects it
                // at index 0, with PC1 and its patch already expanded down to the status node, and
                // the fixture's tasks moved to indexes 1 to 3.
                live.Send("type=1", "task=8", "tasktype=0", "time=20261214101500", "computer=PC1", "caption=App. install Tool");
                Select(live, live.Task(0).Nodes[0].Nodes[0]);
                Assert.True(Enabled(live, "actionCancelSelected"));      // scheduled
                Assert.True(Enabled(live, "actionCollapse"));             // an expanded patch with its status child
                // The status node under the patch is a leaf, so neither expand nor collapse
                // applies.
                Select(live, live.Task(0).Nodes[0].Nodes[0].Nodes[0]);
                Assert.False(Enabled(live, "actionExpand"));              // no children
                Assert.False(Enabled(live, "actionCollapse"));
                // After the insert, task 1 is deployment 101 and task 2 is deployment 102.
                Select(live, live.Task(1));
                Assert.False(Enabled(live, "actionCancelSelected"));     // failed
                Select(live, live.Task(2));
                Assert.True(Enabled(live, "actionCancelSelected"));      // incomplete, its computer rescheduled
                Assert.True(Enabled(live, "actionExpandAll"));
                // A type 3 message reports PC3 of task 102 as running.
                live.Send("type=3", "task=102", "computer=PC3", "icon=1", "status=Running");
                // Another task is selected first, so that returning to task 2 reruns the selection
                // handling with the new computer status.
                Select(live, live.Task(0));
                Select(live, live.Task(2));
                Assert.False(Enabled(live, "actionCancelSelected"));     // deploying on a computer
            }
        }

        [Fact]
        public void RequestsFromOtherModulesAreAnswered()
        {
            using (HistoryDb db = HistoryTests.ThreeDeployments())
            using (LivePage live = new LivePage())
            {
                // Session 12 and task 102 form the remediation link the page offers the scans
                // module for its one auto-remediation.
                string link = "target=idOperationsScans method=remediationlink activate=False args=[12, 102]";
                Func<int> links = () => live.Printed().Split(new[] { link }, StringSplitOptions.None).Length - 1;
                live.Do(() => live.Page.OnRequest("idOperationsScans", "WAKEUP"));
                live.Do(() => live.Page.OnRequest("idOperationsScans", "WAKEUP"));
                // Only the first WAKEUP sends the links; a repeated one adds none.
                Assert.Equal(1, links());
                live.Do(() => live.Page.OnRequest("idOperationsScans", "ReqLinks"));
                live.Do(() => live.Page.OnRequest("idOperationsScans", "ReqLinks"));
                // Each ReqLinks answers again, whatever was sent before, so two more make three.
                Assert.Equal(3, links());
                live.Do(() => { live.Page.OnSelect(); live.Page.OnSelect(); return 0; });
                // OnSelect wakes the scans module but sends no links of its own.
                Assert.Equal(3, links());
                Assert.Contains("method=WAKEUP", live.Printed());

                live.Do(() => live.Page.OnRequest("idOperationsScans", "selectremediation", 102));
                // A known task ID selects that task and expands it.
                Assert.True(live.Do(() => Get<TreeView>(live, "treeViewDeploy").SelectedNode == live.Task(1) && live.Task(1).IsExpanded));
                live.Do(() => live.Page.OnRequest("idOperationsScans", "selectremediation", 999));
                // An unknown ID only logs a warning; the test expects the ID given as a string
                // rather than an int to end in the logged exception.
                live.Do(() => live.Page.OnRequest("idOperationsScans", "selectremediation", "102"));
                string log = PageHelper.Log("lanss_v9_dashboard.csv");
                Assert.Contains("\"WARNING\",\"OpsDeployments\",\"SchedDeploys.SelectTask: Failed to find remediation task with ID: 999\"", log);
                Assert.Contains("\"ERROR\",\"OpsDeployments\",\"SchedDeploys.OnRequest: Exception caught: ", log);

                db.Deployment(4, 1, 0, DateTime.Now, 104, null);
                db.Computer(5, 4, "PC4", 0, "Setup", 4, 1);
                // Refresh works both as the method itself and as the first argument after the from
                // framework method.
                live.Do(() => live.Page.OnRequest("framework", "from framework", "Refresh"));
                Assert.StartsWith("Custom software - ", live.Tree());
                // Once its only computer has no detail rows, the test expects deployment 104 to be
                // left out of the reloaded tree.
                db.Run("DELETE FROM DeploymentDetails WHERE DeploymentID = 5");
                live.Do(() => live.Page.OnRequest("framework", "Refresh"));
                Assert.StartsWith("Install patches - ", live.Tree());

                live.Do(() => Get<Control>(live, "webBrowserLite").Visible = false);
                // RefreshLicenseData reapplies the lite layout, which shows the lite browser
                // again.
                live.Do(() => live.Page.OnRequest("framework", "from framework", "RefreshLicenseData"));
                Assert.True(live.Do(() => Get<Control>(live, "webBrowserLite").Visible));
            }
        }

        [Fact]
        public void DownloadErrorsNodeOpensTheDownloadsPage()
        {
            using (HistoryDb db = HistoryTests.ThreeDeployments())
            using (LivePage live = new LivePage())
            {
                TreeView tree = Get<TreeView>(live, "treeViewDeploy");
                // Only task 1 is expanded, so its child nodes are laid out and have bounds to aim
                // at.
                live.Do(() => { tree.CollapseAll(); live.Task(1).Expand(); return 0; });
                // The point lies two pixels inside the node's left edge, at half its height.
                Func<TreeNode, MouseEventArgs> at = node => live.Do(() =>
                    new MouseEventArgs(MouseButtons.Left, 1, node.Bounds.X + 2, node.Bounds.Y + node.Bounds.Height / 2, 0));
                TreeNode errors = live.Do(() => live.Task(1).Nodes[0]);

                // Hovering over Download Errors shows a hand cursor; over the task, the cursor
                // returns to the default.
                live.Do(() => PageHelper.Call(tree, "OnMouseMove", at(errors)));
                Assert.Equal(Cursors.Hand, live.Do(() => tree.Cursor));
                live.Do(() => PageHelper.Call(tree, "OnMouseMove", at(live.Task(1))));
                Assert.Equal(Cursors.Default, live.Do(() => tree.Cursor));
                // Only a click on the Download Errors node opens the downloads page, with
                // idOperationsDeploy as the sender ID.
                live.Do(() => PageHelper.Call(tree, "OnMouseClick", at(live.Task(1))));
                Assert.DoesNotContain("idOperationsDownloads", live.Printed());
                live.Do(() => PageHelper.Call(tree, "OnMouseClick", at(errors)));
                Assert.Contains("SendRequest: sender=idOperationsDeploy target=idOperationsDownloads method=NOT_USED activate=True args=[]", live.Printed());
            }
        }

        [Fact]
        public void NewCustomSoftwareDeploymentAndHelpLinksReachTheirModules()
        {
            using (LivePage live = new LivePage())
            {
                // The request's one argument is the module message template filled with this
                // page's name and the target's name.
                live.Do(() => { Get<ToolStripMenuItem>(live, "mniNewCustomSoftwareDeployment").PerformClick(); return 0; });
                Assert.Contains("target=custompatchesui method=NOT_USED activate=True args=[" +
                    string.Format(ConstansID.MOD_COMM_XML, "OperationsDeployments", "custompatchesui") + "]", live.Printed());

                Click(live, "helpMonitorScheduledOperations");
                Click(live, "helpAutoDeployMsPatches");
                Click(live, "helpAutoUninstallApplications");
                // The three topics must appear in click order; carriage returns are removed so the
                // check holds whatever line ending Console.WriteLine uses.
                Assert.Contains("HelpLauncher: topic=24905\nHelpLauncher: topic=24765\nHelpLauncher: topic=24767", live.Printed().Replace("\r", ""));
            }
        }

        [Fact]
        public void LearnAboutTheFullEditionStartsTheConfiguredLink()
        {
            // A database with no deployments, made only for its options file, which at first has
            // no LearnAboutFullEditionLink.
            using (HistoryDb db = new HistoryDb("20"))
            using (LivePage live = new LivePage())
            {
                Click(live, "ctLearnAboutFull");
                // Without that option the options lookup throws, and the page logs the exception
                // instead of starting anything.
                Assert.Contains("\"SchedDeploys.LearnMoreAboutFullEdition: Exception caught: ", PageHelper.Log("lanss_v9_dashboard.csv"));

                string script = Path.Combine(db.Dir, "learn.sh"), marker = Path.Combine(db.Dir, "started");
                // Each run appends one line to the marker file, so its line count is the number of
                // starts; chmod makes the script runnable.
                File.WriteAllText(script, "#!/bin/sh\necho started >> " + marker + "\n");
                Process.Start("chmod", "+x " + script).WaitForExit();
                db.Options("20", "LearnAboutFullEditionLink=" + script + "\n");

                Click(live, "ctLearnAboutFull");
                // A navigation whose fragment is LINKID_InformationAboutFullVersion is cancelled
                // in the lite browser and starts the link instead.
                WebBrowserNavigatingEventArgs navigation = new WebBrowserNavigatingEventArgs(new Uri("file:///tmp/template.xml#LINKID_InformationAboutFullVersion"), "");
                live.Do(() => PageHelper.Call(Get<WebBrowser>(live, "webBrowserLite"), "OnNavigating", navigation));
                Assert.True(navigation.Cancel);
                live.Do(() => { Get<ToolStripMenuItem>(live, "mniLearnMore").PerformClick(); return 0; });
                // The started processes run on their own, so this polls for up to five seconds
                // (500 waits of 10 ms) until the link, the navigation and the menu item have each
                // added a line.
                for (int i = 0; i < 500 && (!File.Exists(marker) || File.ReadAllLines(marker).Length < 3); i++)
                {
                    Thread.Sleep(10);
                }
                Assert.Equal(3, File.ReadAllLines(marker).Length);
            }
        }
    }
}
