// Stand-in for the console's help launcher: prints the help topic it is asked to open.
using System;
using System.Windows.Forms;

namespace Utils
{
    public static class HelpLauncher
    {
        public static void Launch(Control owner, string topicId)
        {
            Console.WriteLine("HelpLauncher: topic={0}", topicId);
        }
    }
}
