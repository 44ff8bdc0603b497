/*
 * Helpers that drive forms in tests and set up camera manager "0". Drive opens a modal dialog and
 * uses a UI timer to run scripted steps on it. Find, Button and Tool locate controls by type and
 * text. Station writes the camera list file and returns the manager pointed at its folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace CameraLevel.Tests
{
    /// <summary>Drives modal dialogs the way a user does: one step a tick on the topmost form opened since.</summary>
    static class Ui
    {
        /// <summary>
        /// open() blocks while the dialog's message loop runs, and the WinForms timer ticks inside
        /// that loop every 250 ms. When every step has run, the dialog gets 20 more ticks (about 5
        /// s) before it is closed.
        /// </summary>
        public static void Drive(Action open, params Action<Form>[] steps)
        {
            int nStep = 0, nIdle = 0;
            // Forms open before the call are snapshotted, so only windows the dialog opens count
            // as targets.
            Form[] before = Application.OpenForms.Cast<Form>().ToArray();
            Timer timer = new Timer { Interval = 250 };
            timer.Tick += (s, e) =>
            {
                Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && !before.Contains(f));
                if (top == null) return;
                if (nStep < steps.Length)
                {
                    Action<Form> step = steps[nStep++];
                    // The step is posted rather than called, so the tick handler returns before
                    // the step acts on the form.
                    top.BeginInvoke(new Action(() => step(top)));
                }
                else if (++nIdle > 20)
                {
                    // This closes a dialog the steps left open, so open() can return.
                    top.Close();
                }
            };
            timer.Start();
            // The timer is stopped and disposed even if open throws.
            try { open(); } finally { timer.Stop(); timer.Dispose(); }
            // Throws if the dialog closed while steps were still pending.
            Assert(nStep == steps.Length, "dialog closed before all steps ran");
        }

        /// <summary>
        /// Searches depth-first and returns the first match, or null if none. A null predicate
        /// matches any control of type T.
        /// </summary>
        public static T Find<T>(Control root, Func<T, bool> pred = null) where T : Control
        {
            foreach (Control c in root.Controls)
            {
                if (c is T t && (pred == null || pred(t))) return t;
                T inner = Find(c, pred);
                if (inner != null) return inner;
            }
            return null;
        }

        public static Button Button(Form form, string text) => Find<Button>(form, b => b.Text == text);

        /// <summary>
        /// Uses the first ToolStrip found. First throws if no item has that text.
        /// </summary>
        public static ToolStripItem Tool(Form form, string text) =>
            Find<ToolStrip>(form).Items.Cast<ToolStripItem>().First(i => i.Text == text);

        static void Assert(bool ok, string msg) { if (!ok) throw new Exception(msg); }
    }

    /// <summary>Camera manager "0" and the settings folder the program uses under its startup path.</summary>
    static class Station
    {
        public static string Dir => Path.Combine(Application.StartupPath, "CameraMgr");

        /// <summary>Writes the station file with these cameras ("[Brand]ID"); the manager rereads it.</summary>
        public static CameraMgr.Environment Set(params string[] cameras)
        {
            // Overwrites the list, with one tag per camera. For example, "[Dahua]DH0001" is
            // written as "<Cam>[Dahua]DH0001</Cam>".
            Directory.CreateDirectory(Path.Combine(Dir, "0"));
            File.WriteAllText(Path.Combine(Dir, "0", "Cameras.txt"), string.Concat(cameras.Select(c => "<Cam>" + c + "</Cam>")));
            // Sets SettingBasePath on the instance for "0", so the manager reads its files from
            // this folder.
            CameraMgr.Environment mgr = CameraMgr.Environment.getInstance("0");
            mgr.SettingBasePath = Dir;
            return mgr;
        }
    }
}
