/*
 * Copies the patcher's own folder, with all subfolders, into the folder of a chosen
 * YukkuriMovieMaker_v3.exe and overwrites existing files. On load the window asks for the exe and
 * starts the copy at once if a valid file was picked; the apply button does the same on demand.
 * The copy runs on a background task that shows each file name in the status text through the
 * dispatcher. The body panel stays disabled until the task ends, and the window closes after a
 * success.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace ApplyPatchToYMM3
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Holds the most recently started copy task; it is assigned and started but never awaited.
        /// </summary>
        Task task;
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("パッチを適用するYukkuriMovieMaker.exeを選択してください。");
            showSelectExeFile();
            if (File.Exists(PathTB.Text))
            {
                // Passes null sender and args, since ApplyButton_Click reads neither.
                ApplyButton_Click(null,null);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            showSelectExeFile();
        }
        private void showSelectExeFile()
        {
            var dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Filter = "ゆっくりMovieMaker3(YukkuriMovieMaker_v3.exe)|YukkuriMovieMaker_v3.exe";
            // Cancelling leaves PathTB unchanged, so any earlier path stays in use.
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                PathTB.Text = dialog.FileName;
            }
        }
        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            if (!File.Exists(PathTB.Text))
            {
                MessageBox.Show("パッチを適用するYukkuriMovieMaker.exeを選択してください。");
                showSelectExeFile();
            }
            // This second check covers the user cancelling the re-prompt or picking nothing.
            if (!File.Exists(PathTB.Text))
            {
                MessageBox.Show("パッチの適用に失敗しました。\nYukkuriMovieMaker.exeが見つかりません。");
                return;
            }
            this.body.IsEnabled = false;
            // The path is read here on the UI thread because the task cannot touch PathTB
            // directly.
            var path = PathTB.Text;
            pushMessage("パッチ処理を開始中");
            task = new Task(() =>
            {
                try
                {
                    // Picking D:\Tools\YMM\YukkuriMovieMaker_v3.exe makes D:\Tools\YMM the target.
                    copyDir(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Path.GetDirectoryName(path));
                }
                catch (Exception ex)
                {
                    // A locked or unwritable target stops the copy; the window is enabled again
                    // so the patch can be applied once more.
                    pushMessage("パッチ処理に失敗");
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        body.IsEnabled = true;
                        MessageBox.Show("パッチの適用に失敗しました。\n" + ex.Message);
                    }));
                    return;
                }
                pushMessage("パッチ処理を完了");
                this.Dispatcher.Invoke(new Action(() =>
                {
                    body.IsEnabled = true;
                    MessageBox.Show("パッチ処理を完了しました。\nパッチファイルは削除しても構いません。");
                    Close();
                }));
            });
            task.Start();
        }

        private void pushMessage(string text)
        {
            // Invoke blocks the worker until the UI thread sets the status, so messages appear in
            // order.
            this.Dispatcher.Invoke(new Action(() =>
            {
                status.Text = text;
            }));
        }

        private void copyDir(string from, string to)
        {
            if (!Directory.Exists(to))
                Directory.CreateDirectory(to);
            foreach (var subDir in Directory.EnumerateDirectories(from))
            {
                // Subfolders are copied before this folder's files, rebuilding the same tree under
                // the target.
                copyDir(subDir, to + "\\" + Path.GetFileName(subDir));
            }
            foreach (var file in Directory.EnumerateFiles(from))
            {
                // Skips the patcher exe, its config and any name containing "_skip"; that pattern
                // has no special characters, so the regex is a plain substring test.
                if (Path.GetFileName(file) != "実行してパッチを適用.exe" && Path.GetFileName(file) != "実行してパッチを適用.exe.config" && !Regex.IsMatch(Path.GetFileName(file), "_skip"))
                {
                    pushMessage("コピー中..." + Path.GetFileName(file));
                    // Any IO failure propagates to the task's catch, and files copied before it
                    // stay in place.
                    File.Copy(file, to + "\\" + Path.GetFileName(file), true);
                }
            }
        }
    }
}
