/*
 * Drives the main window and its camera list dialog through toolbar and button clicks, then checks
 * what the dialogs leave in files and in the station's camera manager. openCameraList clicks the
 * 相机配置 toolbar item and hands its steps to Ui.Drive, and add fills in a brand and an id and
 * presses 添加. Tests that read the station list delete Cameras.txt first, so each of them starts
 * from an empty list.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GarvaNex;
using Xunit;

namespace CameraLevel.Tests
{
    [Collection("ui")]
    public class CameraListTests
    {
        /// <summary>
        /// Entries are saved here as &lt;Cam&gt;[brand]id&lt;/Cam&gt;, and station "0" is the one
        /// whose CameraMgr.Environment the tests query.
        /// </summary>
        static string StationFile => Path.Combine(Application.StartupPath, "CameraMgr", "0", "Cameras.txt");

        /// <summary>
        /// The steps run in the order given, each on a form shown after the click, so a message box
        /// that pops up in between needs a step of its own.
        /// </summary>
        static void openCameraList(MainApp app, params System.Action<Form>[] steps) =>
            Ui.Drive(() => Ui.Tool(app, "相机配置").PerformClick(), steps);

        /// <summary>
        /// The combo box and the text box are found by type alone.
        /// </summary>
        static void add(Form dlg, string brand, string id)
        {
            Ui.Find<ComboBox>(dlg).SelectedItem = brand;
            Ui.Find<TextBox>(dlg).Text = id;
            Ui.Button(dlg, "添加").PerformClick();
        }

        [Fact]
        public void MainWindowOpensWithToolbarViewAndList()
        {
            using (MainApp app = new MainApp())
            {
                app.Show();
                Application.DoEvents();
                Assert.Equal("相机垂直度调节", app.Text);
                Assert.NotNull(Ui.Tool(app, "开始运行"));
                Assert.NotNull(Ui.Find<PictureBox>(app));
                Assert.NotNull(Ui.Find<ListBox>(app));
            }
        }

        /// <summary>
        /// The first session adds and confirms, which must write the entry and leave one camera in
        /// the manager. The second reads the list, deletes the only entry and confirms, after which
        /// the file and the manager must both be empty.
        /// </summary>
        [Fact]
        public void CameraListAddsPersistsAndRemoves()
        {
            File.Delete(StationFile);
            using (MainApp app = new MainApp())
            {
                app.Show();
                openCameraList(app, dlg => add(dlg, "LocalFile", "0"), dlg => Ui.Button(dlg, "确定").PerformClick());
                Assert.Contains("<Cam>[LocalFile]0</Cam>", File.ReadAllText(StationFile));
                Assert.Equal(1, CameraMgr.Environment.getInstance("0").Count);

                string[] listed = null;
                openCameraList(app, dlg =>
                {
                    ListBox lb = Ui.Find<ListBox>(dlg);
                    listed = lb.Items.Cast<string>().ToArray();
                    lb.SelectedIndex = 0;
                    Ui.Button(dlg, "删除").PerformClick();
                }, dlg => Ui.Button(dlg, "确定").PerformClick());
                Assert.Equal(new[] { "[LocalFile]0" }, listed);
                Assert.DoesNotContain("LocalFile", File.ReadAllText(StationFile));
                Assert.Equal(0, CameraMgr.Environment.getInstance("0").Count);
            }
        }

        /// <summary>
        /// A blank id (one space) must raise a message box instead of adding. The step after it
        /// adds a VirtualCam with id 1 and then cancels.
        /// </summary>
        [Fact]
        public void EmptyIdIsRefusedAndCancelRestoresTheList()
        {
            File.Delete(StationFile);
            using (MainApp app = new MainApp())
            {
                app.Show();
                string message = null;
                openCameraList(app,
                    dlg => add(dlg, "LocalFile", " "),
                    box => { message = box.GetType().Name; box.Close(); },
                    dlg => add(dlg, "VirtualCam", "1"),
                    dlg => Ui.Button(dlg, "取消").PerformClick());
                Assert.Contains("MessageBox", message);
                // The file exists again but holds nothing, so neither the blank id nor the
                // cancelled VirtualCam reached it.
                Assert.Equal("", File.ReadAllText(StationFile));
            }
        }

        /// <summary>
        /// Each camera's own dialog opens from 配置 and saves to &lt;id&gt;-CameraSetting.txt in
        /// CameraMgr. Those files are deleted first, so the asserts see only this run's save. The
        /// OK labels differ per dialog ("确  定" with two spaces against "确定").
        /// </summary>
        [Fact]
        public void CameraDialogsOpenFromTheListAndSaveTheirSettings()
        {
            File.Delete(StationFile);
            string dir = Path.Combine(Application.StartupPath, "CameraMgr");
            File.Delete(Path.Combine(dir, "DialogCam-CameraSetting.txt"));
            File.Delete(Path.Combine(dir, "DialogVirtual-CameraSetting.txt"));
            using (MainApp app = new MainApp())
            {
                app.Show();
                openCameraList(app,
                    dlg => { add(dlg, "LocalFile", "DialogCam"); Ui.Button(dlg, "配置").PerformClick(); },
                    cam => { Ui.Find<CheckBox>(cam, c => c.Name == "chkLoop").Checked = true; Ui.Button(cam, "确  定").PerformClick(); },
                    dlg => { add(dlg, "VirtualCam", "DialogVirtual"); Ui.Button(dlg, "配置").PerformClick(); },
                    cam => { Ui.Find<NumericUpDown>(cam).Value = 2100; Ui.Button(cam, "确定").PerformClick(); },
                    dlg => Ui.Button(dlg, "确定").PerformClick());
                Assert.Contains("<Loop>1</Loop>", File.ReadAllText(Path.Combine(dir, "DialogCam-CameraSetting.txt")));
                Assert.Contains("<Port>2100</Port>", File.ReadAllText(Path.Combine(dir, "DialogVirtual-CameraSetting.txt")));
            }
        }

        /// <summary>
        /// Runs once per brand and id from VendorCameraTests.Cameras. A setting with exposure 30000
        /// is written first; the dialog must show that value, and saving 7000 must replace it in
        /// the same file.
        /// </summary>
        [Theory]
        [MemberData(nameof(VendorCameraTests.Cameras), MemberType = typeof(VendorCameraTests))]
        public void VendorDialogOpensFromTheListAndSavesItsSetting(string brand, string id)
        {
            Station.Set();
            string setting = Path.Combine(Station.Dir, id + "-CameraSetting.txt");
            File.WriteAllText(setting, "<Exposure>30000</Exposure>");
            string shown = null;
            using (MainApp app = new MainApp())
            {
                app.Show();
                openCameraList(app,
                    dlg => { add(dlg, brand, id); Ui.Button(dlg, "配置").PerformClick(); },
                    cam =>
                    {
                        Label label = Ui.Find<Label>(cam, l => l.Text == "m_nExposureUs");
                        // The exposure box is matched by position: its top is 3 pixels above the
                        // top of the label reading m_nExposureUs.
                        TextBox exposure = Ui.Find<TextBox>(cam, t => t.Top == label.Top - 3);
                        shown = exposure.Text;
                        exposure.Text = "7000";
                        Ui.Button(cam, "确定").PerformClick();
                    },
                    dlg => Ui.Button(dlg, "确定").PerformClick());
                Assert.Equal("30000", shown);
                Assert.Contains("<Exposure>7000</Exposure>", File.ReadAllText(setting));
            }
        }
    }
}
