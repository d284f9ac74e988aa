// Stand-in for the management console: a window that creates the page, docks it, selects it when
// shown and runs the message loop. The console's other modules are not here.
using System;
using System.Windows.Forms;
using OperationsDeploys;

static class Host
{
    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        SchedDeploys page = new SchedDeploys();
        page.Dock = DockStyle.Fill;
        Form form = new Form();
        form.Text = page.Caption;
        form.Size = new System.Drawing.Size(900, 600);
        form.Controls.Add(page);
        form.Shown += delegate { page.OnSelect(); };
        Application.Run(form);
    }
}
