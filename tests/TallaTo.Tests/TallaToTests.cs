/*
 * Runs TallaTo end to end and reads the workbook it writes with ClosedXML to check sheet names and
 * order, styles and cell values. The expected sheet names are the CSV names with an "exp-" prefix
 * dropped. An info CSV should give an overview sheet first and a file name built from its model
 * value. With no usable CSV, the program should print a message and write no workbook.
 */
using System;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Xunit;

namespace tallato.Tests
{
    // Each test writes its CSV files in a fresh folder and runs the program as Main does.
    public class TallaToTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder and its
        /// workbooks can't collide; Dispose deletes the folder with its contents.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory("tallato").FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string Csv(string name, string text)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void MergeGivesOneSheetPerCsvInArgumentOrder()
        {
            // The quoted field holds a comma, so this checks that "Bolt, M6" stays one text field
            // and 12 becomes a number.
            new TallaTo(new[] { Csv("exp-parts.csv", "Part,Qty\n\"Bolt, M6\",12\n"), Csv("tools.csv", "Tool\nHammer\n") });

            using XLWorkbook workbook = new XLWorkbook(Path.Combine(dir, "info-model.xlsx"));
            Assert.Equal(new[] { "parts", "tools" }, workbook.Worksheets.Select(sheet => sheet.Name));
            IXLCell header = workbook.Worksheet(1).Cell(1, 2);
            Assert.True(header.Style.Font.Bold);
            Assert.Equal(XLAlignmentHorizontalValues.Center, header.Style.Alignment.Horizontal);
            Assert.Equal("Bolt, M6", workbook.Worksheet(1).Cell(2, 1).Value);
            Assert.Equal(12.0, workbook.Worksheet(1).Cell(2, 2).Value);
            Assert.Equal("Hammer", workbook.Worksheet(2).Cell(2, 1).Value);
        }

        [Fact]
        public void InfoFileGivesOverviewFirstAndNamesTheWorkbook()
        {
            // The model value "A.1" should give the file name a-1-info-model.xlsx.
            new TallaTo(new[] { Csv("exp-parts.csv", "Part\nBolt\n"), Csv("exp-info-curmodel.csv", "Model Value,Version Value\nA.1,3\n") });

            using XLWorkbook workbook = new XLWorkbook(Path.Combine(dir, "a-1-info-model.xlsx"));
            Assert.Equal(new[] { "overview", "parts" }, workbook.Worksheets.Select(sheet => sheet.Name));
            IXLWorksheet overview = workbook.Worksheet(1);
            Assert.Equal("Overview", overview.Cell(1, 1).Value);
            Assert.Equal("Model:", overview.Cell(3, 1).Value);
            Assert.Equal("A.1", overview.Cell(3, 2).Value);
            Assert.Equal("Version:", overview.Cell(4, 1).Value);
            Assert.Equal(3.0, overview.Cell(4, 2).Value);
            Assert.Equal(XLColor.FromArgb(23, 123, 16), overview.Cell(3, 1).Style.Border.TopBorderColor);
        }

        [Fact]
        public void WithoutAnExistingCsvItSaysSoAndWritesNoWorkbook()
        {
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            // Empty input makes any console read by the program end at once instead of waiting.
            Console.SetIn(new StringReader(""));

            new TallaTo(new string[0]);
            // One path doesn't exist and the other isn't a .csv, so neither counts.
            new TallaTo(new[] { Path.Combine(dir, "missing.csv"), Csv("parts.txt", "Part\n") });

            Assert.Contains("Start the program with arguments.", output.ToString());
            Assert.Contains("No CSVs in arguments", output.ToString());
            Assert.Empty(Directory.GetFiles(dir, "*.xlsx"));
        }
    }
}
