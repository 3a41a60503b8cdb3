// Stand-in for the report controls and bands of DevExpress XtraReports (no registry serves the library):
// the members that MDBReportManager sets; XtraReport.cs lays them out as plain lines.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using DevExpress.XtraPrinting;

namespace DevExpress.XtraReports.UI
{
	public class XRControl : Component
	{
		public XRControl()
		{
			Text = "";
			Controls = new XRControlCollection();
			DataBindings = new XRBindingCollection();
		}

		public string Name { get; set; }
		public string Text { get; set; }
		public Rectangle Bounds { get; set; }
		public Font Font { get; set; }
		public BorderSide Borders { get; set; }
		public Color BorderColor { get; set; }
		public bool CanGrow { get; set; }
		public bool CanShrink { get; set; }
		public TextAlignment TextAlignment { get; set; }
		public XRControlCollection Controls { get; private set; }
		public XRBindingCollection DataBindings { get; private set; }
	}

	public class XRLabel : XRControl { }

	public class XRLine : XRControl { }

	public class XRPictureBox : XRControl { }

	public class XRPageInfo : XRControl
	{
		public PageInfo PageInfo { get; set; }
	}

	public class Band : XRControl
	{
		public int Height { get; set; }
	}

	public class ReportHeaderBand : Band { }

	public class PageHeaderBand : Band { }

	public class DetailBand : Band { }

	public class ReportFooterBand : Band { }

	public class BottomMarginBand : Band { }

	/// <summary>A band that repeats its own bands for each row of its data member; they are among its Controls too.</summary>
	public class XtraReportBase : Band
	{
		public XtraReportBase()
		{
			Bands = new BandCollection(this);
		}

		public BandCollection Bands { get; private set; }
		public object DataSource { get; set; }
		/// <summary>For a detail band, "table.relation" of the report's DataSet.</summary>
		public string DataMember { get; set; }
	}

	public class DetailReportBand : XtraReportBase
	{
		public DetailReportBand()
		{
			PrintOnEmptyDataSource = true;
		}

		public bool PrintOnEmptyDataSource { get; set; }
	}

	public class BandCollection : Collection<Band>
	{
		XRControl _Owner;

		internal BandCollection(XRControl owner)
		{
			_Owner = owner;
		}

		protected override void InsertItem(int index, Band item)
		{
			base.InsertItem(index, item);
			_Owner.Controls.Add(item);
		}

		/// <summary>The first band of exactly this type among the direct children, or null.</summary>
		public Band GetBandByType(Type bandType)
		{
			foreach (Band band in this)
				if (band.GetType() == bandType)
					return band;
			return null;
		}
	}

	public class XRControlCollection : Collection<XRControl> { }

	public class XRBinding
	{
		public XRBinding(string propertyName, object dataSource, string dataMember, string formatString)
		{
			PropertyName = propertyName;
			DataSource = dataSource;
			DataMember = dataMember;
			FormatString = formatString;
		}

		public string PropertyName { get; private set; }
		public object DataSource { get; private set; }
		/// <summary>The column, after the last '.' of the path through the DataSet.</summary>
		public string DataMember { get; private set; }
		public string FormatString { get; private set; }
	}

	public class XRBindingCollection : Collection<XRBinding>
	{
		public void Add(string propertyName, object dataSource, string dataMember)
		{
			Add(propertyName, dataSource, dataMember, "");
		}

		public void Add(string propertyName, object dataSource, string dataMember, string formatString)
		{
			Add(new XRBinding(propertyName, dataSource, dataMember, formatString));
		}
	}
}
