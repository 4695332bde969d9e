/*
 * Merges CSV files into one Excel workbook through Excel interop, with one worksheet per data CSV,
 * and can add an "overview" sheet built from an info CSV. The constructor drives the whole run: it
 * checks the arguments, starts Excel, calls MergeCsv and then CreateOverviewSheet, saves an .xlsx
 * into the folder of the first accepted CSV, quits Excel and opens the saved file. Fields carry
 * state between these steps: AnalyseArgs fills csvfiles, infofile and outputdir, and
 * CreateOverviewSheet may prefix outfname, so it has to run before the save path is built.
 */
using System;
using System.IO;
using System.Collections.ObjectModel;
using System.Drawing;
using Microsoft.Office.Interop.Excel;

namespace tallato
{
    class TallaTo
    {
        #region Global var
        private string[] args;
        private Application excelApp;
        private Workbook excelWorkbook;
        private Workbook wbSource;
        private Workbook wbTarget;
        private Worksheet ws;
        /// <summary>
        /// ws, er and wbSource are scratch references that each step reassigns.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Range er;

        /// <summary>
        /// Data CSVs in argument order; MergeCsv turns each one into a sheet in the same order.
        /// </summary>
        private Collection<FileInfo> csvfiles = new Collection<FileInfo>();
        private FileInfo infofile = null;
        private DirectoryInfo outputdir = null;
        /// <summary>
        /// Base output name without extension; an info file adds a prefix, so "info-model" is used
        /// as it stands only when no info file is given.
        /// </summary>
        private string outfname = "info-model";
        #endregion


        /// <summary>
        /// Every early exit prints a message and waits for Enter; with no arguments nothing else
        /// happens.
        /// </summary>
        public TallaTo(string[] argsin)
        {
            args = argsin;
            if (args.Length == 0)
            {
                Console.WriteLine("Start the program with arguments.");
                Console.WriteLine("Press a key >>");
                Console.ReadLine();
                return;
            }
            else
            { 
                Console.WriteLine("Arguments:");

                for (int i = 0; i < args.Length; i++)
                {
                    Console.WriteLine(String.Format("Arg[{0}] = [{1}]", i, args[i]));
                }
                Console.WriteLine("  ");

                if (AnalyseArgs() == false)
                {
                    Console.WriteLine("No CSVs in arguments");
                    Console.WriteLine("Press a key >>");
                    Console.ReadLine();
                    return;
                }
                try
                {
                    // Start Excel and get Application object.
                    excelApp = new Application();
                }
                catch (Exception)
                {
                    Console.WriteLine("Can not start EXCEL Application !!!");
                    Console.WriteLine("Press a key >>");
                    Console.ReadLine();
                    return;
                }

                // Stops Excel prompts, such as the ones for overwriting an existing file on SaveAs
                // or closing an unsaved source.
                excelApp.DisplayAlerts = false;
                try
                {
                    excelWorkbook = excelApp.Workbooks.Add();
                    // The new workbook is active right after Add, so wbTarget and excelWorkbook
                    // refer to the same workbook.
                    wbTarget = excelApp.ActiveWorkbook;

                    MergeCsv();

                    CreateOverviewSheet();

                    /* Save the Workbook and quit Excel. */
                    Console.WriteLine("Outputfile:" + outputdir.FullName + outfname + ".xlsx");
                    // Plain concatenation works because outputdir ends with a separator, e.g.
                    // "C:\data\" + "info-model" + ".xlsx".
                    excelWorkbook.SaveAs(outputdir.FullName + outfname + ".xlsx", Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                }
                finally
                {
                    // Excel quits even when the merge fails.
                    // The file is opened with its default program only after Excel has quit.
                    excelApp.Quit();
                }

                // Start the new file in preferred programm
                System.Diagnostics.Process outProcess = new System.Diagnostics.Process();
                outProcess.StartInfo.FileName = outputdir.FullName + outfname + ".xlsx";
                // Shell execution opens the .xlsx in whatever program is registered for that
                // extension.
                outProcess.StartInfo.UseShellExecute = true;
                outProcess.Start();
            }
        }


        /// <summary>
        /// Keeps only existing files whose extension is exactly ".csv"; this is a case-sensitive
        /// match, so ".CSV" is skipped. It returns true only when at least one data CSV exists, and
        /// an info file on its own is not enough.
        /// </summary>
        private bool AnalyseArgs()
        {
            FileInfo file;
            
            for (int i = 0; i < args.Length; i++ )
            {
                file = new FileInfo(args[i]);
                if (file.Exists)
                {
                    if (file.Extension == ".csv")
                    {
                        if (csvfiles.Count == 0)
                        {
                            // The output folder comes from the first accepted CSV, even when that
                            // file is the info file; the trailing separator lets the file name be
                            // appended directly.
                            outputdir = new DirectoryInfo(file.DirectoryName + Path.DirectorySeparatorChar );
                        }

                        // A later matching info file replaces an earlier one, so only the last one
                        // is used.
                        if (file.Name.Contains("info-curmodel"))
                            infofile = file;
                        else
                            csvfiles.Add(file);
                    }
                }
            }

            if (csvfiles.Count > 0)
                return true;
            else
            {
                Console.WriteLine("No CSVs in arguments exists");
                Console.WriteLine("Press a key >>");
                Console.ReadLine();
                return false;
            }
        }

        private void MergeCsv()
        {
            string sheetname = "";
            for (int i = 0; i < csvfiles.Count; i++)
            {
                Console.WriteLine("Merge File = [" + csvfiles[i].FullName + "]");

                // Open csv file
                excelApp.Workbooks.OpenText(csvfiles[i].FullName, Type.Missing, Type.Missing, Type.Missing, XlTextQualifier.xlTextQualifierDoubleQuote,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                // OpenText leaves the opened CSV as the active workbook, and that is how it is
                // picked up here.
                wbSource = excelApp.ActiveWorkbook;

                // Add new sheet
                ws = wbTarget.Worksheets.Add();
                // Moving the sheet after the current last sheet keeps the sheets in csvfiles
                // order.
                ws.Move(Type.Missing, wbTarget.Sheets[wbTarget.Sheets.Count]);
                // Takes the text after the first "-" and before the next "."; for example,
                // "log-voltage.csv" gives "voltage". With no "-", IndexOf gives -1 and the whole
                // name is kept.
                sheetname = csvfiles[i].Name.Substring(csvfiles[i].Name.IndexOf("-") + 1);
                sheetname = sheetname.Substring(0, sheetname.IndexOf("."));
                ws.Name = sheetname;

                // Insert content
                wbSource.Worksheets[1].Range("A:ZZ").Copy();

                // Pastes the copied A:ZZ block starting at A1, so the CSV header ends up in row 1.
                er = ws.Cells[1, 1];
                ws.Paste(er);

                er = ws.Rows["1"];
                er.Font.Bold = true;
                er.HorizontalAlignment = XlHAlign.xlHAlignCenter;

                // AutoFit only covers columns A–Z and rows 1–100, even though up to ZZ is copied.
                ws.Columns["A:Z"].AutoFit();
                ws.Rows["1:100"].AutoFit();
                
                // Close soruce file
                wbSource.Close(false, Type.Missing, Type.Missing);
            }

            // Cleanup - delete first sheet
            wbTarget.Worksheets[1].Delete();

        }

        /// <summary>
        /// Returns with no change when there is no info file; otherwise it builds a label/value
        /// table at the front of the workbook.
        /// </summary>
        private void CreateOverviewSheet()
        {
            string Value;
            Console.WriteLine("Create Overview Sheet " );
            if (infofile == null)
                return;

            // Add new sheet
            ws = wbTarget.Worksheets.Add();
            ws.Move(wbTarget.Sheets[1]);
            

            // OVERVIEW
            // Open csv file
            excelApp.Workbooks.OpenText(infofile.FullName, Type.Missing, Type.Missing, Type.Missing, XlTextQualifier.xlTextQualifierDoubleQuote,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            wbSource = excelApp.ActiveWorkbook;

            Worksheet wsTemp = wbSource.Worksheets[1];

            // maxlength
            int i = 1;
            // Counts header cells from A1 rightward up to the first empty one, so i ends one past
            // the last header column.
            while (wsTemp.Cells[1, i].Value != null)
            {
                i++;
            }

            // Unit/Value Pairs
            
            string name = "";
            // Header j becomes a label in row 2+j with " Value" removed and ":" added, and its
            // second-row value goes beside it. With headers "Model Value" and "Serial Value", i is
            // 3 and rows 3–4 get "Model:" and "Serial:".
            for (int j = 1; j < i; j++)
            {
                name = wsTemp.Cells[1, j].Value;
                name = name.Replace(" Value", "")+":";
                ws.Cells[2 + j, 1].Value = name;
                ws.Cells[2 + j, 2].Value = wsTemp.Cells[2, j].Value;
            }

            // Format
            er = ws.Range[ws.Cells[3, 1], ws.Cells[1 + i, 1]];
            er.Font.Bold = true;
            er.HorizontalAlignment = XlHAlign.xlHAlignRight;

            er = ws.Range[ws.Cells[3, 2], ws.Cells[1 + i, 2]];


            er.HorizontalAlignment = XlHAlign.xlHAlignLeft;

            er = ws.Range[ws.Cells[3, 1], ws.Cells[1 + i, 2]];
            er.Borders.LineStyle = XlLineStyle.xlContinuous;
            // Sets the inner grid and edges in one green colour.
            er.Borders.Color = ColorTranslator.ToOle(Color.FromArgb(23, 123, 16));

            // Adds a thick outline around the table.
            er.BorderAround2(XlLineStyle.xlContinuous, XlBorderWeight.xlThick, XlColorIndex.xlColorIndexAutomatic, ColorTranslator.ToOle(Color.FromArgb(23, 123, 16)));

            // The edges are recoloured after the thick outline is drawn, so the outline also shows
            // the green.
            er.Borders[XlBordersIndex.xlEdgeTop].Color = ColorTranslator.ToOle(Color.FromArgb(23, 123, 16));
            er.Borders[XlBordersIndex.xlEdgeLeft].Color = ColorTranslator.ToOle(Color.FromArgb(23, 123, 16));
            er.Borders[XlBordersIndex.xlEdgeRight].Color = ColorTranslator.ToOle(Color.FromArgb(23, 123, 16));
            er.Borders[XlBordersIndex.xlEdgeBottom].Color = ColorTranslator.ToOle(Color.FromArgb(23, 123, 16));

            // Row 3, column 2 holds the info file's first value, which becomes the file name
            // prefix; for example, "AB.12" gives "ab-12-info-model".
            Value = ws.Cells[3, 2].Value.ToString();

            Value = Value.Replace('.','-');
            outfname = Value.ToLower() + "-" + outfname;

            

            ws.Columns["A:Z"].AutoFit();

            // Name and Head
            ws.Name = "overview";
            // The title is written after the column AutoFit, so its 24-point text does not set the
            // width of column A.
            ws.Cells[1, 1] = "Overview";

            er = ws.Cells[1, 1];
            er.Font.Size = 24;
            er.Font.Bold = true;

            // Row AutoFit starts at row 3 and leaves the title row alone.
            ws.Rows["3:100"].AutoFit();

            // Cleaning
            wbSource.Close(false, Type.Missing, Type.Missing);
        }
    }
}
