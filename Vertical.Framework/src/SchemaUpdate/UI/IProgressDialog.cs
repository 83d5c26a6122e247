/*
 * Progress window contract: start a task with a step total, then advance it one step at a time.
 */
using System.Resources;


namespace Vertical.Framework.SchemaUpdate.UI
{
	public interface IProgressDialog
	{
		void MakeProgress();
		void NewTask(string TaskText, int TaskMax);
		string Text{get;set;}
		void Hide();
		void Show();
	}
}
