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
            using (LivePage live = new LivePage())
            {
                SchedDeploys page = live.Page;
                // Controls are read on the page's own thread; the return value exists only because
                // Do needs a result.
                live.Do(() =>
                {
                    Assert.True(PageHelper.Field<WebBrowser>(page, "webBrowserLite").Visible);
                    Assert.False(PageHelper.Field<Panel>(page, "panelContentMain").Visible);
                    Assert.False(PageHelper.Field<Control>(page, "pageHeaderPatches").Visible);
                    Assert.Equal(90, PageHelper.Field<ActionsNavigationPanel>(page, "navCommonTasks").Height);
                    Assert.Equal("Learn about Security Console full edition", PageHelper.Field<ActionLinkLabel>(page, "ctLearnAboutFull").Text);
                    page.OnSelect();
                    return 0;
                });
                Assert.Contains("SendRequest: sender=idOperationsDeploys target=idOperationsScans method=WAKEUP", live.Printed());
                Assert.Contains("SetStatusBar: text=\"\" icon=-1 busy=False", live.Printed());
                Assert.Contains("\"SchedDeploys..ctor: First log.\"", PageHelper.Log("lanss_v9_dashboard.csv"));
            }
        }
    }
}
