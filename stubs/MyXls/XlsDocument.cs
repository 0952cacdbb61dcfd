// Stand-in for the MyXls library (org.in2bits.MyXls), written on NPOI: only the members the export pages use.
// Cells are kept until Send(), which writes a real .xls (HSSF) and streams it to the current response.
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace org.in2bits.MyXls
{
    public class XlsDocument
    {
        public string FileName = "Book1.xls";
        public readonly SummaryInformation SummaryInformation = new SummaryInformation();
        public readonly DocumentSummaryInformation DocumentSummaryInformation = new DocumentSummaryInformation();
        public readonly Workbook Workbook = new Workbook();

        public byte[] Bytes()
        {
            HSSFWorkbook wb = new HSSFWorkbook();
            wb.CreateInformationProperties();
            if (SummaryInformation.Author != null) wb.SummaryInformation.Author = SummaryInformation.Author;
            if (SummaryInformation.Subject != null) wb.SummaryInformation.Subject = SummaryInformation.Subject;
            if (DocumentSummaryInformation.Company != null) wb.DocumentSummaryInformation.Company = DocumentSummaryInformation.Company;
            Dictionary<string, ICellStyle> styles = new Dictionary<string, ICellStyle>();
            foreach (Worksheet ws in Workbook.Worksheets.list)
            {
                ISheet sheet = wb.CreateSheet(ws.Name);
                foreach (Cell c in ws.Cells.cells.Values)
                {
                    IRow row = sheet.GetRow(c.Row - 1) ?? sheet.CreateRow(c.Row - 1);
                    ICell cell = row.CreateCell(c.Column - 1);
                    object v = c.Value;
                    bool date = v is DateTime;
                    if (v == null || v is DBNull) { }
                    else if (date) cell.SetCellValue((DateTime)v);
                    else if (v is bool) cell.SetCellValue((bool)v);
                    else if (v is string) cell.SetCellValue((string)v);
                    else if (v is IConvertible && !(v is char)) cell.SetCellValue(Convert.ToDouble(v));
                    else cell.SetCellValue(v.ToString());
                    Font f = c.Font;
                    string key = f.Bold + "|" + f.FontName + "|" + f.ColorIndex + "|" + date;
                    ICellStyle style;
                    if (!styles.TryGetValue(key, out style))
                    {
                        IFont font = wb.CreateFont();
                        font.IsBold = f.Bold;
                        if (f.FontName != null) font.FontName = f.FontName;
                        // MyXls indexes the eight fixed colours from 0 (black, white, red, green, blue...); HSSF from 8.
                        font.Color = (short)(f.ColorIndex < 8 ? f.ColorIndex + 8 : f.ColorIndex);
                        style = wb.CreateCellStyle();
                        style.SetFont(font);
                        if (date) style.DataFormat = wb.CreateDataFormat().GetFormat("yyyy-mm-dd hh:mm:ss");
                        styles[key] = style;
                    }
                    cell.CellStyle = style;
                }
            }
            MemoryStream ms = new MemoryStream();
            wb.Write(ms);
            return ms.ToArray();
        }

        public void Send()
        {
            byte[] data = Bytes();
            HttpResponse r = HttpContext.Current.Response;
            r.Clear();
            r.ContentType = "application/vnd.ms-excel";
            r.AddHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(FileName).Replace("+", "%20"));
            r.BinaryWrite(data);
            r.End();
        }
    }

    public class SummaryInformation { public string Author, Subject; }

    public class DocumentSummaryInformation { public string Company; }

    public class Workbook { public readonly Worksheets Worksheets = new Worksheets(); }

    public class Worksheets
    {
        internal readonly List<Worksheet> list = new List<Worksheet>();
        public Worksheet AddNamed(string name) { Worksheet ws = new Worksheet(name); list.Add(ws); return ws; }
    }

    public class Worksheet
    {
        public readonly string Name;
        public readonly Cells Cells = new Cells();
        internal Worksheet(string name) { Name = name; }
    }

    public class Cells
    {
        internal readonly SortedDictionary<long, Cell> cells = new SortedDictionary<long, Cell>();

        // Rows and columns count from 1. Adding a cell again replaces its value and keeps its font.
        public Cell Add(int row, int column, object value)
        {
            if (row < 1 || column < 1) throw new ArgumentOutOfRangeException(row < 1 ? "row" : "column");
            long key = (long)row << 16 | (uint)column;
            Cell c;
            if (!cells.TryGetValue(key, out c)) cells[key] = c = new Cell(row, column);
            c.Value = value;
            return c;
        }
    }

    public class Cell
    {
        public readonly int Row, Column;
        public object Value;
        public readonly Font Font = new Font();
        internal Cell(int row, int column) { Row = row; Column = column; }
    }

    public class Font
    {
        public bool Bold;
        public string FontName;
        public ushort ColorIndex = 0x7FFF; // automatic
    }
}
