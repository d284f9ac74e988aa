using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using OperationsDeploys.Service;

namespace OperationsDeploys.Tests
{
    /// <summary>
    /// The page as the host runs it: in a shown form, on a thread with a message loop (one for the
    /// whole run), so that the pipe worker's reports reach it. The tests send it messages through
    /// the deployment service stand-in and read it on that thread.
    /// </summary>
    sealed class LivePage : IDisposable
    {
        static readonly Control ui = StartUiThread();
        public SchedDeploys Page { get; private set; }
        readonly StringWriter output = new StringWriter();
        Form form;

        static Control StartUiThread()
        {
            // Points the page's log at the test folder before the first page's first entry.
            Directory.CreateDirectory(PageHelper.LogDir);
            Control marshal = null;
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                marshal = new Control();
                marshal.CreateControl();
                ready.Set();
                Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
            return marshal;
        }

        /// <summary>Creates the page docked in a shown form, as the host does; console output is captured.</summary>
        public LivePage()
        {
            ui.Invoke(new Action(() =>
            {
                Console.SetOut(output);
                Page = new SchedDeploys();
                Page.Dock = DockStyle.Fill;
                form = new Form();
                form.Controls.Add(Page);
                form.Show();
            }));
        }

        /// <summary>Sends one message ("key=value" fields) and returns the reply's result.</summary>
        public int Send(params string[] fields)
        {
            return DeploymentService.Send(fields);
        }

        /// <summary>Runs on the page's thread, after what the page has been sent so far.</summary>
        public T Do<T>(Func<T> action)
        {
            return (T)Page.Invoke(action);
        }

        /// <summary>What the page printed to the console (the Framework stand-in's requests) so far.</summary>
        public string Printed()
        {
            return Do(() => output.ToString());
        }

        public string Tree()
        {
            return Do(() => PageHelper.Tree(Page));
        }

        public TreeNode Task(int index)
        {
            return Do(() => PageHelper.Field<TreeView>(Page, "treeViewDeploy").Nodes[index]);
        }

        /// <summary>Starts an action on the page's thread and answers the message box it shows; returns its
        /// text (Mono's message box keeps it in msgbox_text).</summary>
        public string Answer(Action action, string button)
        {
            IAsyncResult done = Page.BeginInvoke(action);
            for (int i = 0; i < 500; i++)
            {
                Form box = Do(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form));
                if (box != null)
                {
                    string text = Do(() =>
                    {
                        Controls(box).OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
                        return PageHelper.Field<string>(box, "msgbox_text");
                    });
                    Page.EndInvoke(done);
                    return text;
                }
                Thread.Sleep(10);
            }
            throw new TimeoutException("No message box");
        }

        static IEnumerable<Control> Controls(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));
        }

        /// <summary>Ends the page's pipe worker (it checks for cancellation after each client) and closes the page.</summary>
        public void Dispose()
        {
            BackgroundWorker worker = Do(() => PageHelper.Field<BackgroundWorker>(Page, "backgroundSchedDeploy"));
            worker.CancelAsync();
            try
            {
                Send("type=0");
            }
            catch (InvalidOperationException)
            {
                // The worker saw the cancellation before it waited for a client.
            }
            while (Do(() => worker.IsBusy))
            {
                Thread.Sleep(10);
            }
            Do(() => { form.Dispose(); return 0; });
        }
    }
}
