/*
 * Gives the tests access to the page's private members and to the log files it writes. A static
 * constructor makes a fresh temporary directory and points the LANDETRO_LOG_DIR environment
 * variable at it; Log then reads named files from that directory. Tree walks the page's private
 * treeViewDeploy into indented text so a whole tree can be compared as one string. Field and Call
 * reach non-public fields and methods by reflection.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace OperationsDeploys.Tests
{
    /// <summary>Reads the page's private parts and its log.</summary>
    static class PageHelper
    {
        /// <summary>
        /// A new GUID per test run keeps runs from reading each other's logs.
        /// </summary>
        public static readonly string LogDir = Path.Combine(Path.GetTempPath(), "opsdeploys-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The explicit static constructor runs on first use of PageHelper, so the variable is set
        /// before any test reads LogDir or a log.
        /// </summary>
        static PageHelper()
        {
            Directory.CreateDirectory(LogDir);
            Environment.SetEnvironmentVariable("LANDETRO_LOG_DIR", LogDir);
        }

        public static string Log(string name)
        {
            string path = Path.Combine(LogDir, name);
            // A log that was never written reads as empty text rather than throwing.
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        /// <summary>The tree as text: one line a node, indented two spaces a level.</summary>
        public static string Tree(SchedDeploys page)
        {
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            // A root "A" with one child "B" gives "A\n  B\n".
            Dump(Field<TreeView>(page, "treeViewDeploy").Nodes, "", text);
            return text.ToString();
        }

        static void Dump(TreeNodeCollection nodes, string indent, System.Text.StringBuilder text)
        {
            foreach (TreeNode node in nodes)
            {
                text.Append(indent + node.Text + "\n");
                Dump(node.Nodes, indent + "  ", text);
            }
        }

        /// <summary>
        /// An unknown field name makes GetField return null, so the call then throws
        /// NullReferenceException.
        /// </summary>
        public static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        public static object Call(object target, string name, params object[] args)
        {
            // Passing a Type selects a static method on that type, which is then invoked with a
            // null instance.
            Type type = target as Type ?? target.GetType();
            MethodInfo method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            try
            {
                return method.Invoke(target is Type ? null : target, args);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrowing the inner exception lets tests assert on the page's own exception
                // instead of the reflection wrapper.
                throw ex.InnerException;
            }
        }
    }
}
