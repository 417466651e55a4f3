// Stand-in for Aspose.Cells (a paid package, not to be used): the members the program calls,
// writing a real .xlsx through ClosedXML.
using System.Collections.Generic;
using ClosedXML.Excel;

namespace Aspose.Cells
{
    public enum SaveFormat
    {
        Xlsx
    }

    public class Workbook
    {
        private readonly XLWorkbook _workbook = new XLWorkbook();

        public List<Worksheet> Worksheets { get; } = new List<Worksheet>();

        public Workbook()
        {
            Worksheets.Add(new Worksheet(_workbook.Worksheets.Add("Sheet1")));
        }

        public void Save(string fileName, SaveFormat saveFormat)
        {
            _workbook.SaveAs(fileName);
        }
    }

    public class Worksheet
    {
        internal Worksheet(IXLWorksheet sheet)
        {
            Cells = new Cells(sheet);
        }

        public Cells Cells { get; }
    }

    /// <summary>
    /// Zero-based row and column, as Aspose counts them; ClosedXML counts from one.
    /// </summary>
    public class Cells
    {
        private readonly IXLWorksheet _sheet;

        internal Cells(IXLWorksheet sheet)
        {
            _sheet = sheet;
        }

        public Cell this[int row, int column] => new Cell(_sheet.Cell(row + 1, column + 1));
    }

    public class Cell
    {
        private readonly IXLCell _cell;

        internal Cell(IXLCell cell)
        {
            _cell = cell;
        }

        public void PutValue(string value)
        {
            _cell.SetValue(value);
        }
    }
}
