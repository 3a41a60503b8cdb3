// Stand-in for AutoCAD, the CAD host (Autodesk.AutoCAD.*): documents with their database and an
// editor that writes to the console, transactions, entity handles and the command attribute.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Gis.Map.Platform;
using OSGeo.MapGuide;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
	public static class Application
	{
		static readonly DocumentCollection documents = new DocumentCollection();

		public static DocumentCollection DocumentManager
		{
			get { return documents; }
		}
	}
}

namespace Autodesk.AutoCAD.ApplicationServices
{
	public class DocumentCollection
	{
		Document active;

		/// <summary>The drawing the user works in; a first one is opened when none is.</summary>
		public Document MdiActiveDocument
		{
			get { return active ?? (active = Add()); }
			set { active = value; }
		}

		/// <summary>Opens a new, empty drawing (the host's own action).</summary>
		public Document Add()
		{
			return new Document();
		}
	}

	public class Document
	{
		internal Document()
		{
			Database = new Database();
			Editor = new Editor(Database);
		}

		public Editor Editor { get; private set; }
		public Database Database { get; private set; }

		public DocumentLock LockDocument()
		{
			return new DocumentLock();
		}
	}

	public class DocumentLock : IDisposable
	{
		public void Dispose()
		{
		}
	}
}

namespace Autodesk.AutoCAD.DatabaseServices
{
	public static class HostApplicationServices
	{
		public static Database WorkingDatabase
		{
			get { return ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database; }
		}
	}

	/// <summary>A drawing's database: its entities by handle and what AutoCAD Map keeps with it.</summary>
	public class Database
	{
		readonly TransactionManager transactions = new TransactionManager();
		internal readonly Dictionary<long, KeyValuePair<MgLayerBase, IDictionary<string, object>>> Entities =
			new Dictionary<long, KeyValuePair<MgLayerBase, IDictionary<string, object>>>();
		internal AcMapMapManagementService MapService;
		internal AcMapResourceService ResourceService;
		internal AcMapFeatureService FeatureService;

		public TransactionManager TransactionManager
		{
			get { return transactions; }
		}

		/// <summary>Adds an entity made from a feature of a layer and gives its id.</summary>
		internal ObjectId AddEntity(MgLayerBase layer, IDictionary<string, object> feature)
		{
			long handle = Entities.Count + 1;
			Entities[handle] = new KeyValuePair<MgLayerBase, IDictionary<string, object>>(layer, feature);
			return new ObjectId(handle);
		}
	}

	public class TransactionManager
	{
		public Transaction StartTransaction()
		{
			return new Transaction();
		}
	}

	/// <summary>Nothing FDO_Com does goes through it, so there is nothing to undo or commit.</summary>
	public class Transaction : IDisposable
	{
		public void Dispose()
		{
		}
	}

	public struct Handle
	{
		internal Handle(long value) : this()
		{
			Value = value;
		}

		public long Value { get; private set; }
	}

	public struct ObjectId
	{
		internal ObjectId(long handle) : this()
		{
			Handle = new Handle(handle);
		}

		public Handle Handle { get; private set; }
	}
}

namespace Autodesk.AutoCAD.EditorInput
{
	public class Editor
	{
		readonly Database database;

		internal Editor(Database database)
		{
			this.database = database;
		}

		public void WriteMessage(string message, params object[] parameter)
		{
			Console.Write(parameter.Length == 0 ? message : string.Format(message, parameter));
		}

		/// <summary>
		/// Prints the prompt and reads from standard input the handles of the drawing's entities (one
		/// when SingleOnly); an answer naming none of them gives Error.
		/// </summary>
		public PromptSelectionResult GetSelection(PromptSelectionOptions options)
		{
			WriteMessage(options.MessageForAdding + " ");
			var ids = new List<ObjectId>();
			long handle;
			foreach (string word in (Console.ReadLine() ?? "").Split(new[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries))
				if (long.TryParse(word, out handle) && database.Entities.ContainsKey(handle) && !ids.Contains(new ObjectId(handle)))
					ids.Add(new ObjectId(handle));
			if (options.SingleOnly && ids.Count > 1)
				ids.RemoveRange(1, ids.Count - 1);
			return new PromptSelectionResult(ids.Count == 0 ? PromptStatus.Error : PromptStatus.OK, new SelectionSet(ids.ToArray()));
		}
	}

	public class PromptSelectionOptions
	{
		public bool SingleOnly { get; set; }
		public string MessageForAdding { get; set; }
	}

	public enum PromptStatus
	{
		OK,
		Error
	}

	public class PromptSelectionResult
	{
		internal PromptSelectionResult(PromptStatus status, SelectionSet value)
		{
			Status = status;
			Value = value;
		}

		public PromptStatus Status { get; private set; }
		public SelectionSet Value { get; private set; }
	}

	public class SelectionSet
	{
		readonly ObjectId[] ids;

		internal SelectionSet(ObjectId[] ids)
		{
			this.ids = ids;
		}

		public ObjectId[] GetObjectIds()
		{
			return ids;
		}
	}
}

namespace Autodesk.AutoCAD.Runtime
{
	[AttributeUsage(AttributeTargets.Method)]
	public class CommandMethodAttribute : Attribute
	{
		public CommandMethodAttribute(string globalName)
		{
			GlobalName = globalName;
		}

		public string GlobalName { get; private set; }
	}
}
