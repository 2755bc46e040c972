/*
 * Produces workbooks in the XML spreadsheet format that Excel opens by way of the mso-application
 * processing instruction. ExportDataTableToWorksheet streams one XmlTextWriter through a fixed
 * order of parts: document properties, workbook window settings, a single default style, one
 * worksheet holding every value as a text cell, and worksheet options. List2DataTable turns the
 * items of a ListCollectionView into a DataTable with one column per public instance property,
 * which is the input shape the export method takes. The two methods share no state.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Data;
using System.Xml;
using System.Xml.Serialization;
using WorkScheduler.Model;

namespace WorkScheduler.Plugin.Export {
    public class ExcelExportXml {

        private System.Data.DataTable List2DataTable(System.Windows.Data.ListCollectionView list) {
            DataTable res = new DataTable("dt_list");

            // The first item gives the columns, so it is made current first.
            list.MoveCurrentToFirst();
            // Three brush and border properties are excluded by name. Column types come from the
            // first item, so every later item must expose the same properties. An empty view
            // leaves CurrentItem null, and GetType then throws.
            var props = list.CurrentItem.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(x => x.Name != "Background" && x.Name != "BorderBrush" && x.Name != "BorderThickness").ToArray();
            foreach (var prop in props) {
                res.Columns.Add(new DataColumn(prop.Name, prop.PropertyType));
            }
            // The do-while adds the current item before advancing, so the first item is included.
            // The loop stops when MoveCurrentToNext finds no further item, which means a view of
            // three items yields three rows.
            list.MoveCurrentToFirst();
            do {
                DataRow dr = res.NewRow();
                foreach (var prop in props) {
                    dr[prop.Name] = prop.GetValue(list.CurrentItem, null);
                }
                res.Rows.Add(dr);
            } while (list.MoveCurrentToNext());
            return res;
        }

        public static void ExportDataTableToWorksheet(DataTable dataSource, string fileName) {
            var encoding = Encoding.UTF8;
            // Opening the writer on the file name creates the file or truncates an existing one,
            // and the XML is written in UTF-8.
            XmlTextWriter textWritter = new XmlTextWriter(fileName, encoding);

            textWritter.Formatting = Formatting.Indented;
            textWritter.WriteStartDocument();
            // This processing instruction marks the XML as an Excel sheet, so the file opens as a
            // spreadsheet rather than as plain XML.
            textWritter.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");

            // The root element sets the spreadsheet namespace as the default, so later elements
            // written without a namespace (Styles, Worksheet, Row, Cell) fall into it. The o, x,
            // ss and html prefixes are declared here so that the ss: and x: attributes below
            // resolve.
            textWritter.WriteStartElement("Workbook", "urn:schemas-microsoft-com:office:spreadsheet");
            textWritter.WriteAttributeString("xmlns", "o", null, "urn:schemas-microsoft-com:office:office");
            textWritter.WriteAttributeString("xmlns", "x", null, "urn:schemas-microsoft-com:office:excel");
            textWritter.WriteAttributeString("xmlns", "ss", null, "urn:schemas-microsoft-com:office:spreadsheet");
            textWritter.WriteAttributeString("xmlns", "html", null, "http://www.w3.org/TR/REC-html40");

            textWritter.WriteStartElement("DocumentProperties", "urn:schemas-microsoft-com:office:office");
            // The author fields take the signed-in user name and the creation time comes from the
            // local clock; the company and version values are fixed.
            textWritter.WriteElementString("Author", Environment.UserName);
            textWritter.WriteElementString("LastAuthor", Environment.UserName);
            textWritter.WriteElementString("Created", DateTime.Now.ToString("u") + "Z");
            textWritter.WriteElementString("Company", "Unknown");
            textWritter.WriteElementString("Version", "11.8122");
            textWritter.WriteEndElement();

            textWritter.WriteStartElement("ExcelWorkbook", "urn:schemas-microsoft-com:office:excel");
            // Window size, position and protection flags are fixed values and do not depend on the
            // data.
            textWritter.WriteElementString("WindowHeight", "13170");
            textWritter.WriteElementString("WindowWidth", "17580");
            textWritter.WriteElementString("WindowTopX", "120");
            textWritter.WriteElementString("WindowTopY", "60");
            textWritter.WriteElementString("ProtectStructure", "False");
            textWritter.WriteElementString("ProtectWindows", "False");
            textWritter.WriteEndElement();

            //Style Excel Sheet mit default Style Normal, mit normaler Schriftart etc.
            textWritter.WriteStartElement("Styles");
            // This single style has ID Default and name Normal. No cell references another style,
            // so every cell uses it. WriteElementString with a null value writes an empty element.
            textWritter.WriteStartElement("Style");
            textWritter.WriteAttributeString("ss", "ID", null, "Default");
            textWritter.WriteAttributeString("ss", "Name", null, "Normal");
            textWritter.WriteStartElement("Alignment");
            textWritter.WriteAttributeString("ss", "Vertical", null, "Bottom");
            textWritter.WriteEndElement();
            textWritter.WriteElementString("Borders", null);
            textWritter.WriteElementString("Font", null);
            textWritter.WriteElementString("Interior", null);
            textWritter.WriteElementString("NumberFormat", null);
            textWritter.WriteElementString("Protection", null);
            textWritter.WriteEndElement();
            textWritter.WriteEndElement();

            //Daten aus DataTable in DataRows schreiben
            textWritter.WriteStartElement("Worksheet");
            // The worksheet takes the DataTable's name. The expanded counts come straight from the
            // table: 4 columns and 10 rows give 4 and 10. Column names are not written, so the
            // sheet holds only the data rows.
            textWritter.WriteAttributeString("ss", "Name", null, dataSource.TableName);
            textWritter.WriteStartElement("Table");
            textWritter.WriteAttributeString("ss", "ExpandedColumnCount", null, dataSource.Columns.Count.ToString());
            textWritter.WriteAttributeString("ss", "ExpandedRowCount", null, dataSource.Rows.Count.ToString());
            textWritter.WriteAttributeString("x", "FullColumns", null, "1");
            textWritter.WriteAttributeString("x", "FullRows", null, "1");
            textWritter.WriteAttributeString("ss", "DefaultColumnWidth", null, "60");
            foreach (DataRow row in dataSource.Rows) {
                textWritter.WriteStartElement("Row");
                // Every cell is typed String and filled with ToString, so numbers and dates arrive
                // as text, and DBNull becomes an empty cell.
                foreach (object rowValue in row.ItemArray) {
                    textWritter.WriteStartElement("Cell");
                    textWritter.WriteStartElement("Data");
                    textWritter.WriteAttributeString("ss", "Type", null, "String");
                    textWritter.WriteValue(rowValue.ToString());
                    textWritter.WriteEndElement();
                    textWritter.WriteEndElement();
                }
                textWritter.WriteEndElement();
            }
            // This closes only the Table element; the Worksheet stays open so that
            // WorksheetOptions is nested inside it.
            textWritter.WriteEndElement();

            //Weitere Stellen
            textWritter.WriteStartElement("WorksheetOptions", "urn:schemas-microsoft-com:office:excel");
            // Header and footer margins and page margins are fixed. The empty Selected element and
            // the first pane's active row and column describe the initial view.
            textWritter.WriteStartElement("PageSetup");
            textWritter.WriteStartElement("Header");
            textWritter.WriteAttributeString("x", "Margin", null, "0.4921259845");
            textWritter.WriteEndElement();
            textWritter.WriteStartElement("Footer");
            textWritter.WriteAttributeString("x", "Margin", null, "0.4921259845");
            textWritter.WriteEndElement();
            textWritter.WriteStartElement("PageMargins");
            textWritter.WriteAttributeString("x", "Bottom", null, "0.984251969");
            textWritter.WriteAttributeString("x", "Left", null, "0.78740157499999996");
            textWritter.WriteAttributeString("x", "Right", null, "0.78740157499999996");
            textWritter.WriteAttributeString("x", "Top", null, "0.984251969");
            textWritter.WriteEndElement();
            textWritter.WriteEndElement();
            textWritter.WriteElementString("Selected", null);
            textWritter.WriteStartElement("Panes");
            textWritter.WriteStartElement("Pane");
            textWritter.WriteElementString("Number", "1");
            textWritter.WriteElementString("ActiveRow", "1");
            textWritter.WriteElementString("ActiveCol", "1");
            textWritter.WriteEndElement();
            textWritter.WriteEndElement();
            textWritter.WriteElementString("ProtectObjects", "False");
            textWritter.WriteElementString("ProtectScenarios", "False");
            textWritter.WriteEndElement();

            // These two calls close Worksheet and then Workbook. Flush and Close then write out
            // the buffer and release the file, so other programs can open it.
            textWritter.WriteEndElement();
            textWritter.WriteEndElement();
            textWritter.Flush();
            textWritter.Close();
        }
    }
}
