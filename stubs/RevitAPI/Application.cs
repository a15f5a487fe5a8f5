// Plain stand-in of the host API (see README.md, Stand-ins): application, creation factories, attributes and exceptions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
	public enum LanguageType { Unknown = -1, English_USA = 0, German, Spanish, French, Italian, Dutch, Chinese_Simplified, Chinese_Traditional, Japanese, Korean, Russian, Czech, Polish, Hungarian, Brazilian_Portuguese, English_GB }
	public enum ProductType { Unknown, Revit, MEP, Architecture, Structure }

	public partial class Application
	{
		internal readonly List<Document> m_documents = new List<Document>();
		private readonly List<string> m_journal = new List<string>();
		public Application() { Create = new Autodesk.Revit.Creation.Application(); }
		public Autodesk.Revit.Creation.Application Create { get; }
		public string VersionNumber => "2019";
		public string VersionName => "Autodesk Revit 2019 (stand-in)";
		public string VersionBuild => "20190101_0000(x64)";
		public string SubVersionNumber => "2019.0";
		public ProductType Product => ProductType.MEP;
		public LanguageType Language => LanguageType.English_USA;
		public string Username => Environment.UserName;
		public string SharedParametersFilename { get; set; } = "";
		public string FamilyTemplatePath { get; set; } = "";
		public double ShortCurveTolerance => 1.0 / 304.8 * 0.8;
		public double VertexTolerance => 0.0005233;
		public DocumentSet Documents { get { DocumentSet s = new DocumentSet(); foreach (Document d in m_documents) s.Insert(d); return s; } }
		/// <summary>Journal lines written by the add-ins.</summary>
		public IList<string> Journal => m_journal;
		public void WriteJournalComment(string comment, bool timeStamp) { m_journal.Add(comment); Console.Error.WriteLine("[journal] " + comment); }

		/// <summary>A new, empty project; used by the stand-in's host.</summary>
		public Document NewProjectDocument(string title) => new Document(this, false, title);
		public Document NewProjectDocument(UnitSystem unitSystem) => NewProjectDocument("Project1");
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

	public enum UnitSystem { Imperial, Metric }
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
		public XYZ NewXYZ(double x, double y, double z) => new XYZ(x, y, z);
		public CurveArray NewCurveArray() => new CurveArray();
		public CurveArrArray NewCurveArrArray() => new CurveArrArray();
		public ReferenceArray NewReferenceArray() => new ReferenceArray();
		public ElementSet NewElementSet() => new ElementSet();
		public Line NewLineBound(XYZ a, XYZ b) => Line.CreateBound(a, b);
		public Line NewLine(XYZ a, XYZ b, bool bound) => bound ? Line.CreateBound(a, b) : Line.CreateUnbound(a, b.Subtract(a));
		public Arc NewArc(XYZ end0, XYZ end1, XYZ pointOnArc) => Arc.Create(end0, end1, pointOnArc);
		public Arc NewArc(Plane plane, double radius, double startAngle, double endAngle) => Arc.Create(plane, radius, startAngle, endAngle);
		public Arc NewArc(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis) => Arc.Create(center, radius, startAngle, endAngle, xAxis, yAxis);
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
	public enum JournalingMode { UsingCommandData, NoCommandData }

	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class TransactionAttribute : Attribute { public TransactionAttribute(TransactionMode mode) { Mode = mode; } public TransactionMode Mode { get; } }
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class RegenerationAttribute : Attribute { public RegenerationAttribute(RegenerationOption option) { Option = option; } public RegenerationOption Option { get; } }
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class JournalingAttribute : Attribute { public JournalingAttribute(JournalingMode mode) { Mode = mode; } public JournalingMode Mode { get; } }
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
