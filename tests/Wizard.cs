using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using PSTConverterWizard;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PSTConverterWizard.Tests
{
    /// <summary>
    /// Drives the wizard as a user would: the window runs on its own UI thread the way Main runs
    /// it, the test fills the steps, presses the buttons and answers the message boxes.
    /// </summary>
    public sealed class Wizard : IDisposable
    {
        public MainWindow Window { get; private set; }
        public List<string> Boxes { get; } = new List<string>();
        private readonly Thread uiThread;

        public Wizard()
        {
            ManualResetEventSlim loaded = new ManualResetEventSlim();
            uiThread = new Thread(() =>
            {
                Window = new MainWindow();
                Window.Shown += (s, e) => loaded.Set();
                Application.Run(Window);
            });
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.Start();
            Assert.True(loaded.Wait(TimeSpan.FromSeconds(60)), "the window did not open");
        }

        public T Field<T>(string name)
        {
            return (T)typeof(MainWindow).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(Window);
        }

        public T Control<T>(string name) where T : Control
        {
            return OnUi(() => (T)Window.Controls.Find(name, true).Single());
        }

        public T OnUi<T>(Func<T> function)
        {
            if (!Window.InvokeRequired)
                return function();
            IAsyncResult call = Window.BeginInvoke(function);
            Assert.True(call.AsyncWaitHandle.WaitOne(TimeSpan.FromMinutes(1)), "the window did not answer");
            return (T)Window.EndInvoke(call);
        }

        public void OnUi(Action action)
        {
            OnUi<object>(() => { action(); return null; });
        }

        public void Click(string buttonName)
        {
            Button button = Control<Button>(buttonName);
            Window.BeginInvoke(new MethodInvoker(button.PerformClick));
        }

        /// <summary>
        /// Step 1: loads the source folder and checks the nodes whose name passes the filter (all
        /// but the root by default); step 2: picks the target and destination, sets the options.
        /// </summary>
        public void Choose(string source, string target, string destination = "", Func<TreeNode, bool> check = null, Action<MainWindow> options = null)
        {
            OnUi(() =>
            {
                Control<TextBox>("txtSource").Text = source;
                Control<Button>("btnLoadSource").PerformClick();
                foreach (TreeNode node in AllNodes(Control<TreeView>("tvSource").Nodes).Where(n => n.Parent != null))
                    node.Checked = check == null || check(node);
                Control<Button>("btnNext").PerformClick();
                ListBox targets = Control<ListBox>("lstTarget");
                targets.SelectedIndex = targets.Items.Cast<object>().Select(item => item.ToString()).ToList().IndexOf(target);
                Control<TextBox>("txtDestination").Text = destination;
                options?.Invoke(Window);
                Control<Button>("btnNext").PerformClick();
            });
        }

        /// <summary>
        /// Presses Convert and answers every box that comes up until the job has ended.
        /// </summary>
        public void Convert(Func<string, string> answer = null)
        {
            // The job is taken in the click's own call; one that has already let go of it is only
            // left with its result box.
            int boxesBefore = Boxes.Count;
            Thread job = OnUi(() => { Control<Button>("btnConvert").PerformClick(); return Field<Thread>("oDisplayFolders"); });
            WaitAnswering(() => job == null ? Boxes.Count > boxesBefore : !job.IsAlive, answer ?? (text => "OK"), TimeSpan.FromMinutes(3));
        }

        /// <summary>
        /// Waits for the condition, clicking the button the answer names in each message box.
        /// </summary>
        public void WaitAnswering(Func<bool> done, Func<string, string> answer, TimeSpan timeout)
        {
            DateTime end = DateTime.Now + timeout;
            while (!done())
            {
                Assert.True(DateTime.Now < end, "timed out; boxes: " + string.Join(" | ", Boxes));
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form.GetType().Name != "MessageBoxForm" || !form.Visible)
                        continue;
                    string text = (string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                    string choice = answer(text);
                    Button button = form.Controls.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == choice);
                    if (button == null)
                        continue;
                    Boxes.Add(text);
                    Assert.True(form.BeginInvoke(new MethodInvoker(button.PerformClick)).AsyncWaitHandle.WaitOne(TimeSpan.FromMinutes(1)), "the box did not answer");
                }
                Thread.Sleep(100);
            }
        }

        public static IEnumerable<TreeNode> AllNodes(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                yield return node;
                foreach (TreeNode child in AllNodes(node.Nodes))
                    yield return child;
            }
        }

        public void Dispose()
        {
            try
            {
                if (!Window.IsDisposed)
                    Window.BeginInvoke(new MethodInvoker(Window.Close));
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            uiThread.Join(TimeSpan.FromSeconds(30));
        }

        /// <summary>
        /// Runs the body with some settings of the program's settings file changed, as a user
        /// would edit it before starting the program.
        /// </summary>
        public static void WithSettings(IDictionary<string, string> changes, Action body)
        {
            string path = typeof(MainWindow).Assembly.Location + ".config";
            string original = File.ReadAllText(path);
            XDocument config = XDocument.Parse(original);
            foreach (XElement add in config.Descendants("add").Where(a => changes.ContainsKey((string)a.Attribute("key"))))
                add.SetAttributeValue("value", changes[(string)add.Attribute("key")]);
            config.Save(path);
            try
            {
                body();
            }
            finally
            {
                File.WriteAllText(path, original);
            }
        }
    }
}
