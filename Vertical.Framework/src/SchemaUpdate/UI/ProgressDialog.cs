/*
 * A fixed, centred window without a control box shows a task label and a progress bar. NewTask
 * starts each task and MakeProgress advances it, and both pump pending window messages so the
 * window repaints while work runs on the same thread.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Vertical.Framework.SchemaUpdate.UI
{
	/// <summary>
	/// A small window that shows the current content creation task and its progress.
	/// </summary>
	internal class ProgressDialog : Form, IProgressDialog
	{
		private Label taskLabel = new Label();
		private ProgressBar progressBar = new ProgressBar();

		public ProgressDialog()
		{
			this.Text = "Updating the database";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.ControlBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.ClientSize = new Size(360, 70);
			this.taskLabel.SetBounds(12, 10, 336, 20);
			this.progressBar.SetBounds(12, 36, 336, 20);
			this.Controls.Add(this.taskLabel);
			this.Controls.Add(this.progressBar);
		}

		internal string TaskText
		{
			get { return this.taskLabel.Text; }
		}

		internal ProgressBar ProgressBar
		{
			get { return this.progressBar; }
		}

		public void NewTask(string TaskText, int TaskMax)
		{
			this.taskLabel.Text = TaskText;
			this.progressBar.Maximum = TaskMax;
			this.progressBar.Value = 0;
			Application.DoEvents();
		}

		public void MakeProgress()
		{
			// ProgressBar throws when Value is set above Maximum, so calls beyond the task's count
			// just leave the bar full.
			if (this.progressBar.Value < this.progressBar.Maximum)
				this.progressBar.Value++;
			Application.DoEvents();
		}
	}
}
