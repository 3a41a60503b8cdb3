/*
 * Defines wizard navigation buttons, a cancelable page event type and the page control whose
 * internal On* methods raise its events for subscribers. A page finds its sheet by casting the
 * form that hosts it, so it must be placed on a WizardSheet before GetWizard or SetWizardButtons
 * is used.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace MDBReportManager
{
	[System.Runtime.InteropServices.ComVisible(false)]
	[Flags]
	public enum WizardButtons
	{
		/// <summary>
		/// Values are bit flags and combine, so Back | Next gives 3 and shows both buttons.
		/// </summary>
		None = 0,
		Back = 1,
		Next = 2,
		Finish = 4
	}

	[System.Runtime.InteropServices.ComVisible(false)]
	public delegate void WizardPageEventHandler(object sender, WizardPageEventArgs e);

	[System.Runtime.InteropServices.ComVisible(false)]
	public class WizardPageEventArgs : CancelEventArgs
	{
		public WizardPageEventArgs()
		{
		}
	}

	/// <summary>
	/// A page of a WizardSheet: the sheet raises SetActive when it shows the page, WizardNext or WizardBack
	/// when it leaves it (e.Cancel keeps it) and WizardFinish on Finish.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class WizardPage : UserControl
	{
		public event WizardPageEventHandler WizardNext;
		public event WizardPageEventHandler WizardBack;
		public event CancelEventHandler WizardFinish;
		public event CancelEventHandler SetActive;

		public WizardSheet GetWizard()
		{
			// Throws InvalidCastException if the hosting form is not a WizardSheet, and returns
			// null if the page is on no form yet.
			return (WizardSheet)this.FindForm();
		}

		public void SetWizardButtons(WizardButtons buttons)
		{
			this.GetWizard().SetWizardButtons(buttons);
		}

		internal void OnSetActive(CancelEventArgs e)
		{
			// With no subscribers the args pass back untouched, so Cancel keeps whatever value the
			// caller set.
			if (SetActive != null)
				SetActive(this, e);
		}

		internal void OnWizardNext(WizardPageEventArgs e)
		{
			if (WizardNext != null)
				WizardNext(this, e);
		}

		internal void OnWizardBack(WizardPageEventArgs e)
		{
			if (WizardBack != null)
				WizardBack(this, e);
		}

		internal void OnWizardFinish(CancelEventArgs e)
		{
			if (WizardFinish != null)
				WizardFinish(this, e);
		}
	}

}
