using System;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Service;

namespace WorkScheduler.Base.Provider
{
	/// <summary>
	/// This class is the base for all XML data providers.
	/// </summary>
	public abstract class XMLProviderBase
	{
		protected const string c_RootAttrVersion = "version";

		protected LogProviderProxy LogProvider { get; private set; }
		public int Version { get; protected set; } = 1;

		public XMLProviderBase(LogProviderProxy logProvider)
		{
			LogProvider = logProvider ?? throw new ArgumentNullException(nameof(logProvider));
		}

		/// <summary>
		/// Reads an XML document from a file.
		/// </summary>
		/// <param name="xdocFilename">The file name.</param>
		/// <returns>The content as XDocument.</returns>
		protected XDocument ReadDocFromFile(string xdocFilename)
		{
			// A crash between deleting the original and renaming the temporary file in
			// WriteDocToFile leaves only ".new"; it is promoted here so that data is not lost.
			if (!System.IO.File.Exists(xdocFilename) && System.IO.File.Exists(xdocFilename + ".new"))
			{
				System.IO.File.Move(xdocFilename + ".new", xdocFilename);
			}

			if (System.IO.File.Exists(xdocFilename))
			{
				// Load throws on malformed XML; the exception reaches the caller.
				var xd = XDocument.Load(xdocFilename);

				var versionAttr = xd.Root.Attribute(c_RootAttrVersion);
				int version;
				if (versionAttr != null && int.TryParse(versionAttr.Value, out version))
				{
					Version = version;
					return xd;
				}

				// A missing or non-numeric version attribute is treated as the first format, which
				// triggers the upgrade path.
				Version = 1;
				return xd;
			}

			return null;
		}

		/// <summary>
		/// Writes the content of an XDocument to a file. This method is using 
		/// an intermediate file to prevent data loss in case of an exception.
		/// </summary>
		/// <param name="xDoc"></param>
		/// <param name="xdocFilename"></param>
		protected void WriteDocToFile(XDocument xDoc, string xdocFilename)
		{
			// Failures are logged, not rethrown, so callers cannot tell whether the save
			// succeeded.
			try
			{
				// write to new tmp file
				using (var writer = new XmlTextWriter(xdocFilename + ".new", Encoding.UTF8))
				{
					writer.Formatting = Formatting.Indented;
					xDoc.WriteTo(writer);
				}

				// move tmp file to overwrite the original file
				System.IO.File.Delete(xdocFilename);
				// The original is deleted first because File.Move does not overwrite an existing
				// target.
				System.IO.File.Move(xdocFilename + ".new", xdocFilename);
			}
			catch (Exception exc)
			{

				LogProvider.WriteError(exc);
			}
		}

		/// <summary>
		/// Creates a new XDocument with a standard version attribute.
		/// </summary>
		/// <param name="rootElement">The name of the root element.</param>
		/// <returns>The XDocument.</returns>
		protected static XDocument CreateNewDocument(string rootElement)
		{
			return CreateNewDocument(rootElement, 1);
		}

		protected static XDocument CreateNewDocument(string rootElement, int version)
		{
			return new XDocument(
				new XDeclaration("1.0", null, null),
				new XElement(rootElement, new XAttribute(c_RootAttrVersion, version))
				);
		}
	}
}
