// Stand-in for Excel and its interop assembly, which can't be had here: it holds only the members that
// TallaTo uses, in the forms it uses them, and hands the spreadsheet work on to ClosedXML.
using System.Collections.Generic;
using System.Drawing;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using ClosedXML.Excel;
using Microsoft.VisualBasic.FileIO;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlSaveAsAccessMode { xlNoChange }
    public enum XlTextQualifier { xlTextQualifierDoubleQuote }
    public enum XlHAlign { xlHAlignCenter, xlHAlignLeft, xlHAlignRight }
    public enum XlLineStyle { xlContinuous }
    public enum XlBorderWeight { xlThick }
    public enum XlColorIndex { xlColorIndexAutomatic }
    public enum XlBordersIndex { xlEdgeTop, xlEdgeLeft, xlEdgeRight, xlEdgeBottom }

    public class Application
    {
        // What Range.Copy() put there, for Worksheet.Paste.
        internal Range clipboard;

        public Application()
        {
            Workbooks = new Workbooks(this);
        }

        public bool DisplayAlerts { get; set; }
        public Workbooks Workbooks { get; }
        public Workbook ActiveWorkbook => Workbooks.open.LastOrDefault();

        public void Quit()
        {
            while (Workbooks.open.Count > 0)
                ActiveWorkbook.Close();
        }
    }

    public class Workbooks
    {
        private readonly Application app;
        // The open workbooks; the last one opened is the active one.
        internal readonly List<Workbook> open = new List<Workbook>();

        internal Workbooks(Application app)
        {
            this.app = app;
        }

        public Workbook Add()
        {
            XLWorkbook xl = new XLWorkbook();
            xl.AddWorksheet();
            open.Add(new Workbook(app, xl));
            return app.ActiveWorkbook;
        }

        // Reads a comma-separated file, whose fields may be quoted in double quotes, into a new workbook of
        // one sheet. A number becomes a number, other text stays text and an empty field stays empty. The
        // other options are those TallaTo passes and are not read.
        public void OpenText(string filename, params object[] options)
        {
            Workbook workbook = Add();
            IXLWorksheet sheet = workbook.xl.Worksheet(1);
            using (TextFieldParser parser = new TextFieldParser(filename) { Delimiters = new[] { "," }, TrimWhiteSpace = false })
            {
                for (int row = 1; !parser.EndOfData; row++)
                {
                    string[] fields = parser.ReadFields();
                    for (int column = 1; column <= fields.Length; column++)
                    {
                        string field = fields[column - 1];
                        if (field != "")
                            sheet.Cell(row, column).Value = double.TryParse(field, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? number : field;
                    }
                }
            }
        }
    }

    public class Workbook
    {
        private readonly Application app;
        internal readonly XLWorkbook xl;

        internal Workbook(Application app, XLWorkbook xl)
        {
            this.app = app;
            this.xl = xl;
        }

        public Sheets Worksheets => new Sheets(app, xl);
        public Sheets Sheets => Worksheets;

        // Only the file name is read: the workbook is saved as .xlsx.
        public void SaveAs(string filename, params object[] options)
        {
            xl.SaveAs(filename);
        }

        // Closes without saving.
        public void Close(params object[] options)
        {
            app.Workbooks.open.Remove(this);
            xl.Dispose();
        }
    }

    public class Sheets
    {
        private readonly Application app;
        private readonly XLWorkbook xl;

        internal Sheets(Application app, XLWorkbook xl)
        {
            this.app = app;
            this.xl = xl;
        }

        public int Count => xl.Worksheets.Count;

        public dynamic this[int index] => new Worksheet(app, xl.Worksheet(index));

        public dynamic Add()
        {
            return new Worksheet(app, xl.AddWorksheet());
        }
    }

    // A DynamicObject, so that a late-bound sheet answers Range("A:ZZ") as a method too.
    public class Worksheet : DynamicObject
    {
        private readonly Application app;
        private readonly IXLWorksheet xl;

        internal Worksheet(Application app, IXLWorksheet xl)
        {
            this.app = app;
            this.xl = xl;
        }

        public string Name { set => xl.Name = value; }

        // The whole sheet; its indexer picks cells, rows, columns or a span of two ranges.
        public Range Cells => new Range(app, xl.Range(1, 1, XLHelper.MaxRowNumber, XLHelper.MaxColumnNumber));
        public Range Rows => Cells;
        public Range Columns => Cells;
        public Range Range => Cells;

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            result = binder.Name == "Range" ? Range[args[0]] : null;
            return result != null;
        }

        // Puts the sheet just before the sheet Before, or else just after the sheet After.
        public void Move(object Before = null, object After = null)
        {
            int position = ((Worksheet)(Before as Worksheet ?? After)).xl.Position;
            if (After is Worksheet)
                position++;
            // ClosedXML counts the new position with this sheet already taken out.
            if (xl.Position < position)
                position--;
            xl.Position = position;
        }

        // Pastes what was copied, values and formats, with its first cell at the destination.
        public void Paste(Range Destination)
        {
            Destination.xl.FirstCell().CopyFrom(app.clipboard.xl);
        }

        public void Delete()
        {
            xl.Delete();
        }
    }

    public class Range
    {
        private readonly Application app;
        internal readonly IXLRange xl;

        internal Range(Application app, IXLRange xl)
        {
            this.app = app;
            this.xl = xl;
        }

        // [row, column] is the cell counted from this range's first cell; ["1"], ["1:100"] or ["A:Z"] are
        // whole rows or columns of the sheet; [range1, range2] spans from the first range to the second.
        // Writing sets the value.
        public dynamic this[object index1, object index2 = null]
        {
            get
            {
                if (index1 is Range first)
                    return new Range(app, xl.Worksheet.Range(first.xl.FirstCell(), ((Range)index2).xl.LastCell()));
                if (index2 == null)
                {
                    string address = (string)index1;
                    return new Range(app, xl.Worksheet.Range(address.Contains(':') ? address : address + ":" + address));
                }
                return new Range(app, xl.Cell((int)index1, (int)index2).AsRange());
            }
            set
            {
                this[index1, index2].Value = value;
            }
        }

        // The first cell's value: null when it is empty, a double for a number, else its text.
        public object Value
        {
            get
            {
                XLCellValue value = xl.FirstCell().Value;
                return value.IsBlank ? null : value.IsNumber ? value.GetNumber() : value.ToString();
            }
            set
            {
                xl.Value = XLCellValue.FromObject(value);
            }
        }

        // Whole rows take a style as rows, not cell by cell.
        private IXLRows WholeRows => xl.Worksheet.Rows(xl.FirstRow().RowNumber(), xl.LastRow().RowNumber());
        private IXLStyle Style => xl.IsEntireRow() ? WholeRows.Style : xl.Style;

        public Font Font => new Font(Style.Font);

        public XlHAlign HorizontalAlignment
        {
            set => Style.Alignment.Horizontal = value switch
            {
                XlHAlign.xlHAlignCenter => XLAlignmentHorizontalValues.Center,
                XlHAlign.xlHAlignLeft => XLAlignmentHorizontalValues.Left,
                _ => XLAlignmentHorizontalValues.Right,
            };
        }

        public Borders Borders => new Borders(xl);

        // xlContinuous in xlThick, the one line style and weight here, drawn in the given colour.
        public void BorderAround2(XlLineStyle LineStyle, XlBorderWeight Weight, XlColorIndex ColorIndex, object Color)
        {
            xl.Style.Border.OutsideBorder = XLBorderStyleValues.Thick;
            xl.Style.Border.OutsideBorderColor = Borders.FromOle(Color);
        }

        public void Copy()
        {
            app.clipboard = this;
        }

        // Fits the widths of whole columns, else the heights of the rows.
        public void AutoFit()
        {
            if (xl.IsEntireColumn())
                xl.Worksheet.Columns(xl.FirstColumn().ColumnNumber(), xl.LastColumn().ColumnNumber()).AdjustToContents();
            else
                WholeRows.AdjustToContents();
        }
    }

    public class Font
    {
        private readonly IXLFont xl;

        internal Font(IXLFont xl)
        {
            this.xl = xl;
        }

        public bool Bold { set => xl.Bold = value; }
        public double Size { set => xl.FontSize = value; }
    }

    // All the borders of a range, outside and inside, or with an index one edge of it.
    public class Borders
    {
        private readonly IXLRange xl;

        internal Borders(IXLRange xl)
        {
            this.xl = xl;
        }

        // xlContinuous, the one line style here, in Excel's default thin weight.
        public XlLineStyle LineStyle { set => xl.Style.Border.OutsideBorder = xl.Style.Border.InsideBorder = XLBorderStyleValues.Thin; }

        public object Color { set => xl.Style.Border.OutsideBorderColor = xl.Style.Border.InsideBorderColor = FromOle(value); }

        // Excel takes a colour as an OLE colour number (red in the low byte); a value that is no number, such
        // as a System.Drawing.Color, can't be passed on and fails.
        internal static XLColor FromOle(object color)
        {
            return XLColor.FromColor(ColorTranslator.FromOle(System.Convert.ToInt32(color, CultureInfo.InvariantCulture)));
        }

        public Border this[XlBordersIndex index] => new Border(xl, index);
    }

    public class Border
    {
        private readonly IXLRange xl;
        private readonly XlBordersIndex index;

        internal Border(IXLRange xl, XlBordersIndex index)
        {
            this.xl = xl;
            this.index = index;
        }

        public object Color
        {
            set
            {
                XLColor color = Borders.FromOle(value);
                switch (index)
                {
                    case XlBordersIndex.xlEdgeTop: xl.FirstRow().Style.Border.TopBorderColor = color; break;
                    case XlBordersIndex.xlEdgeLeft: xl.FirstColumn().Style.Border.LeftBorderColor = color; break;
                    case XlBordersIndex.xlEdgeRight: xl.LastColumn().Style.Border.RightBorderColor = color; break;
                    case XlBordersIndex.xlEdgeBottom: xl.LastRow().Style.Border.BottomBorderColor = color; break;
                }
            }
        }
    }
}
