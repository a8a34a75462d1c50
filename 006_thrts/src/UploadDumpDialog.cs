/*
 * Shown when the game ends on an OutOfMemoryException: IsCooperator asks the player whether the memory
 * dump may be sent; on yes it shows a small window, on its own thread, with a cancel button that calls
 * the action given to the constructor (it cancels the wait for the upload). EndUpload closes it.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace UploadDumpDialog
{
    public class UploadingDialog : Form
    {
        Action cancel;
        ManualResetEvent shown = new ManualResetEvent(false);

        public UploadingDialog(Action cancel)
        {
            this.cancel = cancel;

            Text = "thrts";
            ClientSize = new Size(320, 90);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;

            var label = new Label();
            label.Text = "メモリダンプを送信しています...";
            label.Location = new Point(12, 12);
            label.Size = new Size(296, 30);
            Controls.Add(label);

            var cancelButton = new Button();
            cancelButton.Text = "キャンセル";
            cancelButton.Location = new Point(220, 52);
            cancelButton.Size = new Size(88, 26);
            cancelButton.Click += (sender, e) =>
            {
                this.cancel();
                Close();
            };
            Controls.Add(cancelButton);

            Shown += (sender, e) => shown.Set();
        }

        public bool IsCooperator()
        {
            var answer = MessageBox.Show("メモリが不足してエラーが発生しました。\n原因の調査のため、メモリダンプを送信してもよろしいですか？", "thrts", MessageBoxButtons.YesNo);
            if (answer != DialogResult.Yes)
            {
                return false;
            }

            var thread = new Thread(() => Application.Run(this));
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            shown.WaitOne();
            return true;
        }

        public void EndUpload()
        {
            if (IsHandleCreated && !IsDisposed)
            {
                Invoke((Action)Close);
            }
        }
    }
}
