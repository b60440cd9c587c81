using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using WinMyDNSAdmin;

namespace WinMyDNS.Tests
{
	/// <summary>
	/// The admin window as Main builds it, shown, with each dialog it opens answered: message boxes are
	/// read and closed, and a file dialog gets the file name set in FileToChoose.
	/// </summary>
	public class AdminWindow : IDisposable
	{
		public readonly DnsAdminForm Form = new DnsAdminForm();
		public readonly List<string> Messages = new List<string>();
		public string FileToChoose = "";
		private readonly HashSet<Form> answered = new HashSet<Form>();
		private readonly System.Threading.Timer watcher;

		public AdminWindow()
		{
			Form.Show();
			Application.DoEvents();
			watcher = new System.Threading.Timer(_ => AnswerDialogs(), null, 100, 100);
		}

		public T Get<T>(string name) => Private.Get<T>(Form, name);

		public void Click(string button) => Get<Button>(button).PerformClick();

		/// <summary>
		/// Keeps the window going until done holds, or throws after seconds.
		/// </summary>
		public void WaitUntil(Func<bool> done, int seconds = 10)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!done())
			{
				if (DateTime.Now > end)
					throw new TimeoutException("The window did not get there");
				Application.DoEvents();
				Thread.Sleep(50);
			}
		}

		/// <summary>
		/// Waits until count messages have been shown and every dialog is closed again.
		/// </summary>
		public void WaitForMessages(int count) =>
			WaitUntil(() => Messages.Count >= count && Application.OpenForms.Cast().All(form => form == Form));

		private void AnswerDialogs()
		{
			foreach (Form dialog in new List<Form>(Application.OpenForms.Cast()))
			{
				if (dialog == Form || !dialog.IsHandleCreated || !dialog.Visible)
					continue;
				lock (answered)
				{
					if (!answered.Add(dialog))
						continue;
					FieldInfo text = dialog.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
					if (text != null)
						lock (Messages)
							Messages.Add((string)text.GetValue(dialog));
				}
				dialog.BeginInvoke((Action)(() => Answer(dialog)));
			}
		}

		private void Answer(Form dialog)
		{
			// Mono's file dialog: type the name into its file name box and press its Open button.
			OpenFileDialog files = Get<OpenFileDialog>("ZoneFileDialog");
			if (Find<Form>(files, "form") == dialog)
			{
				Find<ComboBox>(files, "fileNameComboBox").Text = FileToChoose;
				Find<Button>(files, "openSaveButton").PerformClick();
			}
			else
			{
				dialog.Close();
			}
		}

		private static T Find<T>(object owner, string field) where T : class =>
			typeof(FileDialog).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner) as T;

		public void Dispose()
		{
			watcher.Dispose();
			if (!Form.IsDisposed)
				Form.Close();
			Application.DoEvents();
		}
	}

	internal static class FormCollectionExtensions
	{
		public static IEnumerable<Form> Cast(this FormCollection forms)
		{
			lock (forms)
				return new List<Form>(Enumerable.Cast<Form>(forms));
		}
	}
}
