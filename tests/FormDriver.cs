using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// One program's forms, threads and Accounts.xml: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorveNix.Tests
{
	/// <summary>
	/// Drives the program's forms as a user would: menu clicks, fields and buttons.
	/// </summary>
	static class FormDriver
	{
		public static string AccountsFile
		{
			get { return Path.Combine(Path.GetDirectoryName(new Uri(typeof(MainForm).Assembly.CodeBase).LocalPath), "Accounts.xml"); }
		}

		public static T Field<T>(object owner, string name)
		{
			return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);
		}

		public static void Click(Form form, string menuText)
		{
			foreach (MenuItem top in form.Menu.MenuItems)
				foreach (MenuItem item in top.MenuItems)
					if (item.Text == menuText)
					{
						item.PerformClick();
						return;
					}
			throw new ArgumentException("No menu item " + menuText);
		}

		/// <summary>
		/// Runs start, which opens a modal form, and hands that form to drive once it is shown.
		/// drive must close it; a failure inside drive is rethrown here.
		/// </summary>
		public static void WhileModal<T>(Action start, Action<T> drive, Func<T, bool> match = null) where T : Form
		{
			Exception failure = null;
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach (Form open in Application.OpenForms)
				{
					T modal = open as T;
					if (modal == null || !modal.Visible || (match != null && !match(modal)))
						continue;
					timer.Stop();
					try { drive(modal); }
					catch (Exception ex) { failure = ex; modal.Close(); }
					return;
				}
			};
			timer.Start();
			start();
			timer.Dispose();
			if (failure != null)
				throw new Exception("While driving " + typeof(T).Name, failure);
		}

		/// <summary>
		/// Closes the next message box that opens by its button with the given text, and returns
		/// the box's text.
		/// </summary>
		public static string AnswerMessageBox(Action start, string button)
		{
			string text = null;
			WhileModal<Form>(start, box =>
			{
				foreach (Control c in box.Controls)
				{
					if (c is Button && c.Text == button)
					{
						text = MessageText(box);
						((Button)c).PerformClick();
						return;
					}
				}
				box.Close();
			}, box => box.GetType().Name == "MessageBoxForm");
			return text;
		}

		private static string MessageText(Form box)
		{
			FieldInfo f = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
			return f == null ? "" : (string)f.GetValue(box);
		}

		/// <summary>
		/// A tap (mouse down) on the control at x, y
		/// </summary>
		public static void Tap(Control control, int x, int y)
		{
			typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
		}

		/// <summary>
		/// Closes the main window through the given menu item, or the window itself when null,
		/// and waits until it has gone, which it does once the manager's threads have stopped.
		/// </summary>
		public static void Exit(MainForm main, string menuText = null)
		{
			if (menuText == null)
				main.Close();
			else
				Click(main, menuText);
			Assert.True(PumpUntil(() => main.IsDisposed, 15000), "the window did not close");
		}

		public static bool PumpUntil(Func<bool> condition, int milliseconds)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (!condition())
			{
				if (DateTime.Now > end)
					return false;
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
			return true;
		}
	}
}
