using System;
using System.Windows.Forms;

namespace MDBReportManager
{
	[System.Runtime.InteropServices.ComVisible(false)]
	[Flags]
	public enum WizardButtons
	{
		None = 0,
		Back = 1,
		Next = 2,
		Finish = 4
	}

	[System.Runtime.InteropServices.ComVisible(false)]
	public delegate void WizardPageEventHandler(object sender, WizardPageEventArgs e);

}
