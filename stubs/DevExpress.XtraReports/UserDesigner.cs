// Stand-in for the end-user designer of DevExpress XtraReports (no registry serves the library): a plain
// modal window that lists the report's bands and controls and runs the commands registered for its Open,
// Save and Save As buttons. No report-editing surface is rebuilt.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraReports.UI;

namespace DevExpress.XtraReports.UserDesigner.Native
{
	public static class UICommands
	{
		static readonly Guid Group = new Guid("5d2c6a3e-8f0b-4c1e-9a57-3b6f1d2e4c80");
		public static readonly CommandID OpenFile = new CommandID(Group, 1);
		public static readonly CommandID SaveFile = new CommandID(Group, 2);
		public static readonly CommandID SaveFileAs = new CommandID(Group, 3);
	}
}

namespace DevExpress.XtraReports.UserDesigner
{
	using DevExpress.XtraReports.UserDesigner.Native;

	public enum ReportState { None, Opened, Changed, Saved }

	public delegate void ReportStateEventHandler(object sender, ReportStateEventArgs e);

	public class ReportStateEventArgs : EventArgs
	{
		public ReportStateEventArgs(ReportState reportState)
		{
			ReportState = reportState;
		}

		public ReportState ReportState { get; private set; }
	}

	public delegate void DesignerLoadedEventHandler(object sender, DesignerLoadedEventArgs e);

	public class DesignerLoadedEventArgs : EventArgs
	{
		public DesignerLoadedEventArgs(IServiceProvider designerHost)
		{
			DesignerHost = designerHost;
		}

		/// <summary>Offers the designer's IMenuCommandService.</summary>
		public IServiceProvider DesignerHost { get; private set; }
	}

	/// <summary>The designer's surface: here a tree of the report's bands and controls.</summary>
	public class XRDesignPanel : TreeView
	{
		ReportState _ReportState;

		public event ReportStateEventHandler ReportStateChanged;

		/// <summary>
		/// Nothing in this stub ever sets Changed or Saved, unlike DevExpress, where edits in the
		/// designer mark the report Changed.
		/// </summary>
		public ReportState ReportState
		{
			get { return _ReportState; }
			set
			{
				if (_ReportState == value)
					return;
				_ReportState = value;
				if (ReportStateChanged != null)
					ReportStateChanged(this, new ReportStateEventArgs(value));
			}
		}

		internal void OpenReport(XtraReport report)
		{
			AddNodes(Nodes, report.Bands);
			ExpandAll();
			ReportState = ReportState.Opened;
		}

		static void AddNodes(TreeNodeCollection nodes, IEnumerable<XRControl> controls)
		{
			foreach (XRControl control in controls)
			{
				string member = control.DataBindings.Count == 0 ? "" : " [" + control.DataBindings[0].DataMember + "]";
				TreeNode node = nodes.Add(control.GetType().Name + " " + control.Name + " " + control.Text + member);
				AddNodes(node.Nodes, control.Controls);
			}
		}
	}

	/// <summary>While the designer is open, the report's site hands out its XRDesignPanel.</summary>
	class DesignSite : ISite
	{
		IServiceProvider _Services;

		public DesignSite(IComponent component, IServiceProvider services)
		{
			Component = component;
			_Services = services;
		}

		public IComponent Component { get; private set; }
		public IContainer Container { get { return null; } }
		public bool DesignMode { get { return true; } }
		public string Name { get; set; }

		public object GetService(Type serviceType)
		{
			return _Services.GetService(serviceType);
		}
	}

	class XRDesignForm : Form
	{
		XtraReport _Report;
		XRDesignPanel _Panel = new XRDesignPanel();
		ServiceContainer _Services = new ServiceContainer();
		MenuCommandService _Commands;

		public XRDesignForm(XtraReport report)
		{
			_Report = report;
			_Commands = new MenuCommandService(_Services);
			_Services.AddService(typeof(IMenuCommandService), _Commands);
			_Services.AddService(typeof(XRDesignPanel), _Panel);

			FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35 };
			buttons.Controls.Add(CommandButton("_btnOpen", "Open", UICommands.OpenFile));
			buttons.Controls.Add(CommandButton("_btnSave", "Save", UICommands.SaveFile));
			buttons.Controls.Add(CommandButton("_btnSaveAs", "Save As", UICommands.SaveFileAs));
			buttons.Controls.Add(new Button { Name = "_btnClose", Text = "Close", DialogResult = DialogResult.OK });
			_Panel.Dock = DockStyle.Fill;
			Controls.Add(_Panel);
			Controls.Add(buttons);
			Text = "Report Designer";
			Size = new Size(600, 500);
		}

		Button CommandButton(string name, string text, CommandID command)
		{
			Button button = new Button { Name = name, Text = text };
			button.Click += delegate { _Commands.GlobalInvoke(command); };
			return button;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			_Report.Site = new DesignSite(_Report, _Services);
			_Report.OnDesignerLoaded(new DesignerLoadedEventArgs(_Services));
			_Panel.OpenReport(_Report);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			_Report.Site = null;
			base.OnFormClosed(e);
		}
	}
}
