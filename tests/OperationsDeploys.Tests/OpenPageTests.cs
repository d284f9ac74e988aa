using System.IO;
using System.Windows.Forms;
using GfiAppFramework.UI;
using Xunit;

namespace OperationsDeploys.Tests
{
    public class OpenPageTests
    {
        [Fact]
        public void PageOpensLiteAndOnSelectWakesTheScansModule()
        {
            StringWriter output = new StringWriter();
            Form form;
            SchedDeploys page = PageHelper.Open(out form, output);
            using (form)
            {
                Assert.True(PageHelper.Field<WebBrowser>(page, "webBrowserLite").Visible);
                Assert.False(PageHelper.Field<Panel>(page, "panelContentMain").Visible);
                Assert.Equal(0, PageHelper.Field<ActionsNavigationPanel>(page, "navActions").Height);
                Assert.Equal(90, PageHelper.Field<ActionsNavigationPanel>(page, "navCommonTasks").Height);
                Assert.Equal("Learn about Security Console full edition", PageHelper.Field<ActionLinkLabel>(page, "ctLearnAboutFull").Text);

                page.OnSelect();
                Assert.Contains("SendRequest: sender=idOperationsDeploys target=idOperationsScans method=WAKEUP", output.ToString());
                Assert.Contains("SetStatusBar: text=\"\" icon=-1 busy=False", output.ToString());
                Assert.Contains("\"SchedDeploys..ctor: First log.\"", PageHelper.Log("lanss_v9_dashboard.csv"));
            }
        }
    }
}
