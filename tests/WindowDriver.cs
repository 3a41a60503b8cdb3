using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Program.Tests
{
	/// <summary>
	/// Drives the windows, modal ones and message boxes too, that a call opens.
	/// </summary>
	static class WindowDriver
	{
		/// <summary>
		/// Runs the call; each window it shows (modal ones too) is handed to the next step from a timer,
		/// through BeginInvoke so that a step may open further modal windows. Windows past the steps are closed,
		/// as is the window of a step that fails, whose error is then thrown.
		/// </summary>
		public static void Drive(Action call, params Action<Form>[] steps)
		{
			HashSet<Form> seen = new HashSet<Form>();
			foreach (Form form in Application.OpenForms)
				seen.Add(form);
			int next = 0;
			List<string> extra = new List<string>();
			Exception failed = null;
			using (Timer timer = new Timer { Interval = 50 })
			{
				timer.Tick += delegate
				{
					Form form = Application.OpenForms.Count == 0 ? null : Application.OpenForms[Application.OpenForms.Count - 1];
					if (form == null || !form.Visible || !seen.Add(form))
						return;
					if (next < steps.Length)
					{
						Action<Form> step = steps[next++];
						form.BeginInvoke((Action)(() => {
							try { step(form); }
							catch (Exception e) { failed = e; form.Close(); }
						}));
					}
					else
					{
						extra.Add(form.GetType().Name + " " + MessageText(form));
						form.BeginInvoke((Action)form.Close);
					}
				};
				timer.Start();
				call();
			}
			if (failed != null)
				throw new Exception("A step failed: " + failed.Message, failed);
			Assert.Empty(extra);
			Assert.Equal(steps.Length, next);
		}

		/// <summary>The text of a MessageBox window (Mono keeps it in a field of its form).</summary>
		public static string MessageText(Form form)
		{
			FieldInfo field = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
			return field == null ? form.Text : (string)field.GetValue(form);
		}
	}
}
