// Stand-in for the console framework (GfiAppFramework and its UI libraries): only the members the
// page calls. The console itself is not here; requests and status-bar calls are printed to
// standard output, one line each, with all their arguments.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace GfiAppFramework
{
    /// <summary>Marks a PageControl that the console loads as a page.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PagePartAttribute : Attribute
    {
    }

    /// <summary>A console page: a navigation column, a splitter and the page content.</summary>
    public class PageControl : UserControl
    {
        protected Panel navigationControl = new Panel();
        protected Panel panelPlaceHolder = new Panel();
        protected Splitter splitter = new Splitter();
        protected Panel panelPageContent = new Panel();

        public PageControl()
        {
            navigationControl.Controls.Add(panelPlaceHolder);
            Controls.Add(navigationControl);
            Controls.Add(splitter);
            Controls.Add(panelPageContent);
        }

        public string Caption { get; set; }

        public string ID { get; set; }

        public virtual object OnRequest(String senderId, String method, params Object[] list)
        {
            return null;
        }

        public virtual void OnSelect()
        {
        }
    }

    public static class Framework
    {
        public static void SendRequest(string senderId, string targetId, string method, bool activate, params object[] args)
        {
            Console.WriteLine("SendRequest: sender={0} target={1} method={2} activate={3} args=[{4}]",
                senderId, targetId, method, activate, args == null ? "" : string.Join(", ", args.Select(a => Convert.ToString(a))));
        }

        public static void SetStatusBar(string text, int icon, bool busy)
        {
            Console.WriteLine("SetStatusBar: text=\"{0}\" icon={1} busy={2}", text, icon, busy);
        }
    }
}

namespace GfiAppFramework.UI
{
    /// <summary>A titled column of action links, one under the other.</summary>
    public class ActionsNavigationPanel : FlowLayoutPanel
    {
        public ActionsNavigationPanel()
        {
            FlowDirection = FlowDirection.TopDown;
            WrapContents = false;
        }

        public ControlCollection ActionsList
        {
            get { return Controls; }
        }
    }

    public class ActionLinkLabel : LinkLabel
    {
        public ActionLinkLabel()
        {
            AutoSize = true;
        }

        public bool StartsGroup { get; set; }
    }
}

namespace GfiAppFramework.UI_Controls
{
    public class ActionsNavigationPanelEx : GfiAppFramework.UI.ActionsNavigationPanel
    {
        public Image Image { get; set; }
    }
}

namespace gfiappframeworkex
{
    /// <summary>A page header: image, title and description.</summary>
    public class PageHeaderEx : Control
    {
        public PageHeaderEx()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        }

        public Image ImageMain { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public Font TitleFont { get; set; }
        public Font DescriptionFont { get; set; }
        public Color TitleColor { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            int x = 4;
            if (ImageMain != null)
            {
                e.Graphics.DrawImage(ImageMain, x, 1);
                x += ImageMain.Width + 4;
            }
            using (Brush brush = new SolidBrush(TitleColor))
            {
                e.Graphics.DrawString(Title, TitleFont ?? Font, brush, x, 2);
                e.Graphics.DrawString(Description, DescriptionFont ?? Font, brush, x, 28);
            }
        }
    }
}
