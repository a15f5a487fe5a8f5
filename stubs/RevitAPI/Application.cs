// Plain stand-in of the host API (see README.md, Stand-ins): application, creation factories, attributes and exceptions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{

	public partial class Application
	{
		internal readonly List<Document> m_documents = new List<Document>();
		private readonly List<string> m_journal = new List<string>();
		public Application() { Create = new Autodesk.Revit.Creation.Application(); }
		public Autodesk.Revit.Creation.Application Create { get; }
		public string VersionNumber => "2019";
		public string VersionName => "Autodesk Revit 2019 (stand-in)";
		public string SharedParametersFilename { get; set; } = "";
		/// <summary>Journal lines written by the add-ins.</summary>
		public IList<string> Journal => m_journal;
		public void WriteJournalComment(string comment, bool timeStamp) { m_journal.Add(comment); Console.Error.WriteLine("[journal] " + comment); }

		/// <summary>A new, empty project; used by the stand-in's host.</summary>
		public Document NewProjectDocument(string title) => new Document(this, false, title);
		public Document NewFamilyDocument(string templateFileName)
		{
			if (!File.Exists(templateFileName)) throw new Autodesk.Revit.Exceptions.FileNotFoundException("The template file " + templateFileName + " does not exist.");
			Document doc = DocumentFile.read(this, templateFileName);
			doc.PathName = "";
			doc.Title = "Family" + (m_documents.Count(d => d.IsFamilyDocument));
			return doc;
		}
		public Document OpenDocumentFile(string fileName)
		{
			if (!File.Exists(fileName)) throw new Autodesk.Revit.Exceptions.FileNotFoundException("The file " + fileName + " does not exist.");
			return DocumentFile.read(this, fileName);
		}
	}

}

namespace Autodesk.Revit.DB
{
	public partial class DocumentSet : System.Collections.IEnumerable
	{
		internal readonly List<Document> m_items = new List<Document>();
		public void Insert(Document d) => m_items.Add(d);
		public int Size => m_items.Count;
		public System.Collections.IEnumerator GetEnumerator() => m_items.GetEnumerator();
	}
}

namespace Autodesk.Revit.Creation
{
	public partial class Application
	{
		public Plane NewPlane(XYZ normal, XYZ origin) => new Plane(normal, origin);
		public Plane NewPlane(XYZ xVec, XYZ yVec, XYZ origin) => new Plane(xVec, yVec, origin);
		public Plane NewPlane(CurveArray curves)
		{
			XYZ a = curves[0].GetEndPoint(0), b = curves[0].GetEndPoint(1);
			XYZ c = curves.Size > 1 ? curves[1].GetEndPoint(1) : curves[0].Evaluate(0.5, true);
			return Plane.CreateByThreePoints(a, b, c);
		}
		public CurveArray NewCurveArray() => new CurveArray();
		public CurveArrArray NewCurveArrArray() => new CurveArrArray();
	}

	public partial class Document
	{
		protected readonly Autodesk.Revit.DB.Document m_doc;
		internal Document(Autodesk.Revit.DB.Document doc) { m_doc = doc; }
	}

	public partial class FamilyItemFactory : Document
	{
		internal FamilyItemFactory(Autodesk.Revit.DB.Document doc) : base(doc) { }
	}
}

namespace Autodesk.Revit.Attributes
{
	public enum TransactionMode { Automatic, Manual, ReadOnly }
	public enum RegenerationOption { Automatic, Manual }

	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class TransactionAttribute : Attribute { public TransactionAttribute(TransactionMode mode) { Mode = mode; } public TransactionMode Mode { get; } }
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class RegenerationAttribute : Attribute { public RegenerationAttribute(RegenerationOption option) { Option = option; } public RegenerationOption Option { get; } }
}

namespace Autodesk.Revit.Exceptions
{
	public class ApplicationException : System.ApplicationException { public ApplicationException() { } public ApplicationException(string m) : base(m) { } }
	public class ArgumentException : System.ArgumentException { public ArgumentException() { } public ArgumentException(string m) : base(m) { } }
	public class ArgumentNullException : ArgumentException { public ArgumentNullException(string name) : base("The argument " + name + " is null.") { } }
	public class ArgumentOutOfRangeException : ArgumentException { public ArgumentOutOfRangeException(string m) : base(m) { } }
	public class ArgumentsInconsistentException : ArgumentException { public ArgumentsInconsistentException(string m) : base(m) { } }
	public class InvalidOperationException : System.InvalidOperationException { public InvalidOperationException() { } public InvalidOperationException(string m) : base(m) { } }
	public class ModificationOutsideTransactionException : InvalidOperationException { public ModificationOutsideTransactionException(string m) : base(m) { } }
	public class OperationCanceledException : ApplicationException { public OperationCanceledException() : base("The user aborted the pick operation.") { } public OperationCanceledException(string m) : base(m) { } }
	public class FileNotFoundException : ApplicationException { public FileNotFoundException(string m) : base(m) { } }
	public class InvalidObjectException : InvalidOperationException { public InvalidObjectException(string m) : base(m) { } }
}

namespace Autodesk.Revit.DB.Structure
{
	public enum StructuralType { NonStructural, Beam, Brace, Column, Footing, UnknownFraming }
}
