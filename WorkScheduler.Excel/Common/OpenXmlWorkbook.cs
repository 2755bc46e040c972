/*
 * Wraps an Open XML spreadsheet package opened for editing, creating the file when the path does
 * not exist, and keeps its workbook part and sheet list for the object's lifetime. Worksheets are
 * looked up by name, added empty, or cloned from another worksheet. Each addition creates a new
 * worksheet part and appends a sheet entry linked to it by relationship id, with a sheet id one
 * above the highest existing one. Disposal saves the workbook and the package and then closes it.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.IO;
using System.Linq;
using WorkScheduler.Base.Common.Auxiliary;

namespace WorkScheduler.Excel.Common
{
	internal class OpenXmlWorkbook : Disposable
	{
		private readonly SpreadsheetDocument doc_;
		private readonly WorkbookPart wbp_;
		/// <summary>
		/// The workbook's sheet list, which receives every added sheet entry; a workbook without
		/// one gets an empty list in the constructor.
		/// </summary>
		private readonly Sheets sheets_;

		public OpenXmlWorkbook(string filePath)
		{
			if (new FileInfo(filePath).Exists)
			{
				// An existing file is opened editable, and a package lacking a workbook part gets
				// one added.
				doc_ = SpreadsheetDocument.Open(filePath, isEditable: true);
				wbp_ = doc_.WorkbookPart ?? doc_.AddWorkbookPart();
			}
			else
			{
				doc_ = SpreadsheetDocument.Create(filePath, SpreadsheetDocumentType.Workbook);
				wbp_ = doc_.AddWorkbookPart();
			}

			// A freshly created workbook part has no Workbook element, so one is created before
			// the sheet list is looked up.
			wbp_.Workbook ??= new Workbook();

			if (wbp_.Workbook.GetFirstChild<Sheets>() is Sheets s)
			{
				sheets_ = s;
			}
			else
			{
				sheets_ = new Sheets();
				wbp_.Workbook.AppendChild(sheets_);
			}
		}

		/// <inheritdoc cref="Disposable.DisposingCore()"/>
		protected override void DisposingCore()
		{
			// Enable formula calculation on load
			var workbook = wbp_.Workbook;
			if (workbook != null)
			{
				var calcProps = workbook.CalculationProperties;
				if (calcProps != null)
				{
					// These flags are set only when the workbook already carries calculation
					// properties, so that formulas are recalculated in full on load and on save.
					calcProps.ForceFullCalculation = true;
					calcProps.FullCalculationOnLoad = true;
					calcProps.CalculationOnSave = true;
				}
				workbook.Save();
			}

			// Saving the package before disposing it writes every part changed through this
			// object.
			doc_.Save();
			doc_.Dispose();
		}

		private WorksheetPart InsertWorksheet(string sheetName)
		{
			var insertWs = wbp_.AddNewPart<WorksheetPart>();
			insertWs.Worksheet = new Worksheet(new SheetData());

			// Sheet ids start at 1 for an empty list; otherwise entries without an id count as 0,
			// so ids 1 and 3 give 4.
			uint sheetId = 1;
			if (sheets_.Elements<Sheet>().Any())
			{
				sheetId = sheets_.Elements<Sheet>().Max(s => s.SheetId?.HasValue == true ? s.SheetId.Value : 0) + 1;
			}

			// The relationship id is what links the new sheet entry to the part just added to the
			// workbook.
			var relationshipId = wbp_.GetIdOfPart(insertWs);

			var ws = new Sheet()
			{
				Id = relationshipId,
				SheetId = sheetId,
				Name = sheetName
			};

			sheets_.AppendChild(ws);

			return insertWs;
		}

		private WorksheetPart? GetWorksheetPart(string sheetName)
		{
			// Returns null when no sheet has this name, and GetOrAddWorksheet then inserts one.
			var relationshipId = wbp_.Workbook.Descendants<Sheet>().FirstOrDefault(x => x.Name!.Value!.Equals(sheetName))?.Id;

			if (relationshipId != null && relationshipId.Value != null)
			{
				return (WorksheetPart)wbp_.GetPartById(relationshipId.Value);
			}

			return null;
		}

		public bool ExistsWorksheet(string sheetName)
		{
			ArgumentNullException.ThrowIfNull(sheetName, nameof(sheetName));

			// The name comparison is ordinal and case-sensitive, and an entry without a name is
			// compared as an empty string.
			return sheets_.Elements<Sheet>().Any(x => sheetName.Equals(x.Name?.Value ?? ""));
		}

		public OpenXmlWorksheet GetOrAddWorksheet(string sheetName)
		{
			var ws = GetWorksheetPart(sheetName);
			ws ??= InsertWorksheet(sheetName);

			return new OpenXmlWorksheet(ws);
		}

		public OpenXmlWorksheet CloneWorksheet(OpenXmlWorksheet sourceSheet, string clonedSheetName)
		{
			// Create a new worksheet part
			var insertWs = wbp_.AddNewPart<WorksheetPart>();
			// Clone copies the whole element tree, so the new sheet's cells and formulas are
			// independent of the source.
			insertWs.Worksheet = (Worksheet)sourceSheet.wsp_.Worksheet.Clone();
			// The clone refers to the source sheet's related parts (page setup, drawings) and hyperlinks
			// under the same ids.
			foreach (var part in sourceSheet.wsp_.Parts)
				insertWs.AddPart(part.OpenXmlPart, part.RelationshipId);
			foreach (var link in sourceSheet.wsp_.HyperlinkRelationships)
				insertWs.AddHyperlinkRelationship(link.Uri, link.IsExternal, link.Id);

			var relationshipId = wbp_.GetIdOfPart(insertWs);

			// Create a new sheet entry linked to the new part
			var sheetId = sheets_.Elements<Sheet>().Max(s => s.SheetId?.HasValue == true ? s.SheetId.Value : 0) + 1;
			// The id is one above the highest existing sheet id, as in InsertWorksheet.
			var clonedSheet = new Sheet()
			{
				Id = relationshipId,
				SheetId = sheetId,
				Name = clonedSheetName
			};

			sheets_.AppendChild(clonedSheet);

			return new OpenXmlWorksheet(insertWs);
		}
	}
}
