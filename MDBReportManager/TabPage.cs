using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace MDBReportManager
{
    [ComVisible(false)]
    public partial class TabPage : Form
	{
		public TabPage()
			: base()
		{
			InitializeComponent();
		}

        /// <summary>
        /// Valida i dati impostati sulla form
        /// </summary>
        /// <returns>true se i dati sono validi</returns>
        public virtual bool Validate()
        {
            // The base page accepts any data. Derived pages override this to block moving on.
            return true;
        }
	}
}
