// Stand-in for the report engine of DevExpress XtraReports (no registry serves the library): a plain
// renderer that lays each band's bound values out as lines of cells, exports them, previews them, keeps
// the layout as XML and opens the stand-in designer (UserDesigner.cs).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using DevExpress.XtraReports.UserDesigner;

namespace DevExpress.XtraReports.UI
{
	public class XtraReport : XtraReportBase
	{
		public XtraReport()
		{
			Font = new Font("Arial", 9.75F);
			Margins = new Margins(100, 100, 100, 100);
		}

		public object DataAdapter { get; set; }
		public PaperKind PaperKind { get; set; }
		public Margins Margins { get; set; }
		/// <summary>In hundredths of an inch.</summary>
		public int PageWidth { get { return PaperKind == PaperKind.A4 ? 827 : 850; } }

		public event DesignerLoadedEventHandler DesignerLoaded;

		internal void OnDesignerLoaded(DesignerLoadedEventArgs e)
		{
			if (DesignerLoaded != null)
				DesignerLoaded(this, e);
		}

		#region Layout: each control an element, its settable properties attributes, its bindings XRBinding elements
		public void SaveLayout(Stream stream)
		{
			new XDocument(ToXml(this)).Save(stream);
		}

		/// <summary>Reads a layout that SaveLayout wrote, from the stream's current position.</summary>
		public static XtraReport FromStream(Stream stream, bool loadState)
		{
			return (XtraReport)FromXml(XDocument.Load(stream).Root);
		}

		static XElement ToXml(XRControl control)
		{
			XElement element = new XElement(control.GetType().Name);
			foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(control))
				if (Stored(property) && property.GetValue(control) != null)
					element.Add(new XAttribute(property.Name, property.Converter.ConvertToInvariantString(property.GetValue(control))));
			foreach (XRBinding binding in control.DataBindings)
				element.Add(new XElement("XRBinding", new XAttribute("Property", binding.PropertyName), new XAttribute("Member", binding.DataMember), new XAttribute("Format", binding.FormatString)));
			foreach (XRControl child in control.Controls)
				element.Add(ToXml(child));
			return element;
		}

		static XRControl FromXml(XElement element)
		{
			XRControl control = (XRControl)Activator.CreateInstance(typeof(XRControl).Assembly.GetType("DevExpress.XtraReports.UI." + element.Name.LocalName));
			foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(control))
				if (Stored(property) && element.Attribute(property.Name) != null)
					property.SetValue(control, property.Converter.ConvertFromInvariantString(element.Attribute(property.Name).Value));
			XtraReportBase owner = control as XtraReportBase;
			foreach (XElement child in element.Elements())
			{
				if (child.Name == "XRBinding")
				{
					control.DataBindings.Add((string)child.Attribute("Property"), null, (string)child.Attribute("Member"), (string)child.Attribute("Format"));
					continue;
				}
				XRControl item = FromXml(child);
				if (owner != null && item is Band)
					owner.Bands.Add((Band)item);
				else
					control.Controls.Add(item);
			}
			return control;
		}

		/// <summary>The settable properties that convert to and from text.</summary>
		static bool Stored(PropertyDescriptor property)
		{
			return !property.IsReadOnly && property.ComponentType != typeof(Component) && property.PropertyType != typeof(object)
				&& property.Converter.CanConvertFrom(typeof(string)) && property.Converter.CanConvertTo(typeof(string));
		}
		#endregion

		#region Plain rendering
		/// <summary>
		/// Headers once, then for each row of the master table its detail band and each detail report band
		/// over the child rows of the relation its DataMember names, then footers. A line holds the texts of
		/// the controls that share a top, left to right.
		/// </summary>
		List<List<string>> Render()
		{
			List<List<string>> lines = new List<List<string>>();
			DataSet dataSet = (DataSet)DataSource;
			DataTable master = string.IsNullOrEmpty(DataMember) ? dataSet.Tables[0] : dataSet.Tables[DataMember];
			RenderBands(this, master.Select(), lines);
			return lines;
		}

		static void RenderBands(XtraReportBase owner, DataRow[] rows, List<List<string>> lines)
		{
			foreach (Band band in owner.Bands)
				if (!(band is DetailBand || band is XtraReportBase || IsFooter(band)))
					RenderBand(band, null, lines);
			foreach (DataRow row in rows)
				foreach (Band band in owner.Bands)
				{
					DetailReportBand detail = band as DetailReportBand;
					if (band is DetailBand)
						RenderBand(band, row, lines);
					else if (detail != null)
					{
						DataRow[] children = row.GetChildRows(detail.DataMember.Substring(detail.DataMember.IndexOf('.') + 1));
						if (children.Length > 0 || detail.PrintOnEmptyDataSource)
							RenderBands(detail, children, lines);
					}
				}
			foreach (Band band in owner.Bands)
				if (IsFooter(band))
					RenderBand(band, null, lines);
		}

		static bool IsFooter(Band band)
		{
			return band is ReportFooterBand || band is BottomMarginBand;
		}

		static void RenderBand(Band band, DataRow row, List<List<string>> lines)
		{
			List<XRControl> controls = new List<XRControl>(band.Controls);
			controls.Sort((a, b) => a.Bounds.Y != b.Bounds.Y ? a.Bounds.Y.CompareTo(b.Bounds.Y) : a.Bounds.X.CompareTo(b.Bounds.X));
			List<string> line = null;
			int top = 0;
			foreach (XRControl control in controls)
			{
				string text = TextOf(control, row);
				if (text == "")
					continue;
				if (line == null || control.Bounds.Y != top)
					lines.Add(line = new List<string>());
				top = control.Bounds.Y;
				line.Add(text);
			}
		}

		/// <summary>A control's text, or the value of its first binding in the row, formatted.</summary>
		static string TextOf(XRControl control, DataRow row)
		{
			if (control.DataBindings.Count == 0)
				return control.Text;
			XRBinding binding = control.DataBindings[0];
			string column = binding.DataMember.Substring(binding.DataMember.LastIndexOf('.') + 1);
			if (row == null || !row.Table.Columns.Contains(column))
				return "";
			return string.IsNullOrEmpty(binding.FormatString) ? Convert.ToString(row[column]) : string.Format(binding.FormatString, row[column]);
		}

		List<string> TextLines()
		{
			return Render().ConvertAll(line => string.Join("\t", line));
		}

		string Html()
		{
			StringBuilder html = new StringBuilder("<html><body><table>\r\n");
			foreach (List<string> line in Render())
				html.Append("<tr><td>").Append(string.Join("</td><td>", line.ConvertAll(WebUtility.HtmlEncode))).Append("</td></tr>\r\n");
			return html.Append("</table></body></html>\r\n").ToString();
		}
		#endregion

		#region Exports
		public void ExportToCsv(string path)
		{
			File.WriteAllLines(path, Render().ConvertAll(line => string.Join(",", line.ConvertAll(cell =>
				cell.IndexOfAny(new char[] { ',', '"', '\n' }) < 0 ? cell : "\"" + cell.Replace("\"", "\"\"") + "\""))));
		}

		public void ExportToHtml(string path)
		{
			File.WriteAllText(path, Html());
		}

		public void ExportToMht(string path)
		{
			File.WriteAllText(path, "MIME-Version: 1.0\r\nContent-Type: multipart/related; boundary=\"part\"\r\n\r\n--part\r\n"
				+ "Content-Type: text/html; charset=utf-8\r\n\r\n" + Html() + "--part--\r\n");
		}

		public void ExportToText(string path)
		{
			File.WriteAllLines(path, TextLines());
		}

		/// <summary>A PNG with the text lines drawn on a page-wide white image.</summary>
		public void ExportToImage(string path)
		{
			List<string> lines = TextLines();
			using (Bitmap bitmap = new Bitmap(PageWidth, 20 * lines.Count + 20))
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				graphics.Clear(Color.White);
				for (int i = 0; i < lines.Count; i++)
					graphics.DrawString(lines[i].Replace("\t", "    "), Font, Brushes.Black, 10, 10 + 20 * i);
				bitmap.Save(path, ImageFormat.Png);
			}
		}

		/// <summary>No PDF, RTF or Excel writer is rebuilt: these write the plain text lines.</summary>
		public void ExportToPdf(string path)
		{
			ExportToText(path);
		}

		public void ExportToRtf(string path)
		{
			ExportToText(path);
		}

		public void ExportToXls(string path)
		{
			ExportToText(path);
		}

		public void ExportToXlsx(string path)
		{
			ExportToText(path);
		}
		#endregion

		#region Windows
		/// <summary>A plain modal window with the text lines.</summary>
		public void ShowPreviewDialog()
		{
			using (Form form = new Form())
			{
				form.Text = "Preview";
				form.Size = new Size(800, 600);
				form.Controls.Add(new TextBox { Name = "_tbPreview", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false,
					Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 10), Text = string.Join(Environment.NewLine, TextLines()) });
				form.ShowDialog();
			}
		}

		public void ShowDesignerDialog()
		{
			using (XRDesignForm form = new XRDesignForm(this))
				form.ShowDialog();
		}
		#endregion
	}
}
