using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Linq;
using WorkScheduler.Base.Common.Auxiliary;

namespace WorkScheduler.Excel.Common;

/// <summary>
/// ワークシート
/// </summary>
internal class OpenXmlWorksheet : Disposable
{
	internal readonly WorksheetPart? wsp_;

	/// <summary>Initializes a new instance of the <see cref="OpenXmlWorksheet" /> class.</summary>
	/// <param name="worksheetPart">ワークシート</param>
	/// <exception cref="ArgumentNullException"/>
	public OpenXmlWorksheet(WorksheetPart worksheetPart)
	{
		wsp_ = worksheetPart ?? throw new ArgumentNullException(nameof(worksheetPart));
	}

	/// <summary>
	/// 動的に作成したリソースのファイナライザ
	/// </summary>
	protected override void DisposeCore()
	{
	}
	#region 静的メソッド
	/// <summary>
	/// 列indexから列名を取得する
	/// </summary>
	/// <param name="col">列index</param>
	/// <returns>列名</returns>
	private static string GetColName(int col)
	{
		var A為 = Convert.ToChar(Convert.ToByte('A'));
		var 列名 = "";
		// Columns are 1-based: 28 gives (27 % 26) = 'B', then col becomes 1 and adds 'A', so "AB".
		// Zero or negative input returns an empty name.
		for (; col > 0; col = (col - 1) / 26)
		{   //A~Zの列名を作成。
			列名 = Convert.ToString((char)(A為 + (col - 1) % 26)) + 列名;
		}
		return 列名;
	}
	/// <summary>
	/// ワークシート内のセルを取得する
	/// </summary>
	/// <param name="worksheetPart">ワークシート</param>
	/// <param name="columnName">列名</param>
	/// <param name="rowIndex">行番号</param>
	/// <returns>取得したセル( 存在しない場合はnull )</returns>
	private static Cell? GetWorksheetCell(WorksheetPart? worksheetPart, string columnName, int rowIndex)
	{
		var sheetData = worksheetPart?.Worksheet?.GetFirstChild<SheetData>();
		if (sheetData == null) { return null; }
		// Only rows with an explicit RowIndex can match; rows without one are never found here.
		var row = sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex != null && r.RowIndex == rowIndex);
		if (row == null) { return null; }
		var cellRef = columnName + rowIndex.ToString();
		return row.Elements<Cell>().FirstOrDefault(c => c.CellReference != null && c.CellReference.Value == cellRef);
	}
	/// <summary>
	/// ワークシート内のセルを取得する。
	/// 存在しない場合はワークシート内に作成する。
	/// </summary>
	/// <param name="worksheetPart">ワークシート</param>
	/// <param name="columnName">列名</param>
	/// <param name="rowIndex">行番号</param>
	/// <returns>取得したセル</returns>
	/// <remarks>
	/// https://stackoverflow.com/questions/13300252/cannot-insert-the-open-xml-element-dtsendmail-on-the-current-index-it-should-p/13304436#13304436
	/// を参考にして新規ワークシートでも実行できるように修正した。
	/// </remarks>
	private static Cell GetOrAddWorksheetCell(WorksheetPart worksheetPart, string columnName, int rowIndex)
	{
		// Lets a freshly created worksheet part be written to without its XML having been set up
		// first.
		var worksheet = worksheetPart.Worksheet ?? (worksheetPart.Worksheet = new Worksheet(new SheetData()));
		var sheetData = worksheet?.GetFirstChild<SheetData>() ?? worksheet?.AppendChild(new SheetData());
		var row = sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex != null && r.RowIndex == rowIndex);
		if (row == null)
		{
			// A new row goes before the first row with a higher index, so rows stay in ascending order.
			row = new Row() { RowIndex = (uint)rowIndex };
			sheetData.InsertBefore(row, sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex != null && r.RowIndex > rowIndex));
		}
		var cellRef = columnName + rowIndex.ToString();
		var cell = row.Elements<Cell>().FirstOrDefault(c => c.CellReference != null && c.CellReference.Value == cellRef);
		if (cell != null) { return cell; }
		Cell? refCell = null;
		foreach (var cellBase in row.Elements<Cell>())
		{
			// Finds the first cell of a later column; cells inside a row must keep column order. In
			// one row a longer reference has the later column; of equal length, the text decides.
			var reference = cellBase.CellReference?.Value ?? "";
			if (reference.Length > cellRef.Length || reference.Length == cellRef.Length && string.Compare(reference, cellRef, true) > 0)
			{
				refCell = cellBase;
				break;
			}
		}
		cell = new Cell();
		cell.CellReference = cellRef;
		// With no later cell found, refCell stays null and the new cell goes at the end of the
		// row.
		row.InsertBefore(cell, refCell);
		return cell;
	}
	#endregion 静的メソッド
	#region メソッド
	#region Setter Getter
	/// <summary>
	/// セルの値を設定する
	/// </summary>
	/// <param name="cellCol">セルの列index</param>
	/// <param name="cellRow">セルの行index</param>
	/// <param name="value">セルに設定する値</param>
	public void SetValue(int cellCol, int cellRow, object? value)
	{
		if (wsp_ == null) { return; }
		var cell = GetOrAddWorksheetCell(wsp_, GetColName(cellCol), cellRow);
		// Clears any old formula and value so the cell holds only what is written below.
		cell.RemoveAllChildren();
		switch (value)
		{
			case string string値:
				cell.CellValue = new CellValue(string値);
				cell.DataType = new EnumValue<CellValues>(CellValues.String);
				break;
			case int int値:
				cell.CellValue = new CellValue(int値);
				cell.DataType = new EnumValue<CellValues>(CellValues.Number);
				break;
			case double dbl値:
				cell.CellValue = new CellValue(dbl値);
				cell.DataType = new EnumValue<CellValues>(CellValues.Number);
				break;
			case DateTime date値:
				cell.CellValue = new CellValue(date値);
				cell.DataType = new EnumValue<CellValues>(CellValues.Date);
				break;
			case null:
				// Null blanks the cell: no value and no type.
				cell.DataType = null;
				break;
			default:
				// Any other type, including long, decimal or bool, is rejected rather than
				// converted.
				throw new NotImplementedException($"DataType {value?.GetType()} is not implemented yet.");
		}
	}
	/// <summary>
	/// セルの値を取得する
	/// </summary>
	/// <param name="cellCol">セルの列index</param>
	/// <param name="cellRow">セルの行index</param>
	/// <returns>取得した値</returns>
	public object? GetValue(int cellCol, int cellRow)
	{
		if (wsp_ == null) { return null; }
		var Cell = GetWorksheetCell(wsp_, GetColName(cellCol), cellRow);
		// Returns the stored text without converting it back to a number or date, and null when
		// the row or cell is absent. A shared-string cell holds the index of its text in the
		// shared-string table.
		if (Cell?.DataType?.Value == CellValues.SharedString)
		{
			var table = ((SpreadsheetDocument)wsp_.OpenXmlPackage).WorkbookPart?.SharedStringTablePart?.SharedStringTable;
			return table?.Elements<SharedStringItem>().ElementAt(int.Parse(Cell.CellValue!.Text)).InnerText;
		}
		return Cell?.CellValue?.Text;
	}
	#endregion Setter Getter
	/// <summary>
	/// セル値を再計算する様に設定する
	/// </summary>
	/// <param name="cellCol">セルの列index</param>
	/// <param name="cellRow">セルの行index</param>
	public void CalculateCell(int cellCol, int cellRow)
	{
		if (wsp_ == null) { return; }
		var Cell = GetWorksheetCell(wsp_, GetColName(cellCol), cellRow);
		// Cells that don't exist or have no formula are left untouched.
		if (Cell != null && Cell.CellFormula != null) { Cell.CellFormula.CalculateCell = true; }
	}
	#endregion メソッド
}
