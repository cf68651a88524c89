/*
 * Tests the Excel datasource on a workbook in the data folder of the test output directory, whose
 * columns are read as F1…Fn. The Contacts sheet's first line is expected to become the field
 * labels and be skipped when rows are read. Setting FirstLineContainsHeaders to false keeps that
 * line as data. For the Numbers sheet, Initialize itself returns that setting as false. Missing
 * settings and a missing file are expected to fail in specific ways.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BravaLor.Datasources.ADO.RUS2015.Excel;
using BravaLor.Datasources.RUS2015.Exceptions;
using BravaLor.Datasources.RUS2015.Interface;
using BravaLor.Datasources.RUS2015.Support;
using Xunit;

namespace BravaLor.Datasources.ADO.RUS2015.Tests
{
    /// <summary>The Excel datasource on tests/data/contacts.xlsx: sheet Contacts with a header line, sheet Numbers without.</summary>
    public class ExcelADODatasourceTests
    {
        /// <summary>
        /// Backslashes become forward slashes so the path can be pasted into the JSON settings as
        /// is, since a raw backslash would start a JSON escape.
        /// </summary>
        private static readonly string Workbook = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "contacts.xlsx").Replace("\\", "/");

        /// <summary>
        /// Reads the datasource in portions of the given size after PrepareForRead and joins the
        /// rows. It does not call Close, so each caller closes the datasource itself.
        /// </summary>
        private static List<Dictionary<string, string>> readAll(IDatasource Datasource, int Portion)
        {
            Datasource.PrepareForRead();
            var rows = new List<Dictionary<string, string>>();
            while (!Datasource.FinishedReading)
                rows.AddRange(Datasource.ReadNextData(Portion).Cast<Dictionary<string, string>>());
            return rows;
        }

        [Fact]
        public void GetInfoListsTheSheets()
        {
            // Each sheet name ends in $, which the workbook reader appends to every sheet name.
            var info = (ExcelADOGetInfoResponse)new ExcelADODatasource().GetInfo("{\"File\":\"" + Workbook + "\"}");

            Assert.Equal(new[] { "Contacts$", "Numbers$" }, info.Sheets);
        }

        [Fact]
        public void ReadsASheetWithAHeaderLineWithoutIt()
        {
            IDatasource datasource = new ExcelADODatasource();
            datasource.Initialize("{\"File\":\"" + Workbook + "\",\"Sheet\":\"Contacts$\"}", true);

            var fields = datasource.AutoCreateFields().ToList();
            // The labels come from the header line, while the rows below are still keyed F1.
            Assert.Equal(new[] { "Name", "Phone" }, fields.Select(f => f.FieldLabel));
            Assert.Equal(DatasourceFieldType.PhoneNumber, fields[1].FieldType);
            // Four lines minus the header line give 3 records.
            Assert.Equal(3, datasource.GetTotalRecords());
            var rows = readAll(datasource, 2);
            datasource.Close();

            // The header text Name does not appear among the values, so the first line was
            // skipped.
            Assert.Equal(new[] { "Anna de Vries", "Bram Jansen", "Chris Bakker" }, rows.Select(r => r["F1"]));
        }

        [Fact]
        public void ReadsEveryLineWhenTheFirstIsNotAHeader()
        {
            IDatasource datasource = new ExcelADODatasource();
            datasource.Initialize("{\"File\":\"" + Workbook + "\",\"Sheet\":\"Contacts$\",\"FirstLineContainsHeaders\":false}", true);

            // With the flag off, the labels are the column names F1 and F2, and the header line
            // counts as a fourth record.
            Assert.Equal(new[] { "F1", "F2" }, datasource.AutoCreateFields().Select(f => f.FieldLabel));
            Assert.Equal(4, datasource.GetTotalRecords());
            Assert.Equal(new[] { "Name", "Anna de Vries", "Bram Jansen", "Chris Bakker" }, readAll(datasource, 100).Select(r => r["F1"]));
        }

        [Fact]
        public void DetectsASheetWithoutAHeaderLineAndPreviewsIt()
        {
            IDatasource datasource = new ExcelADODatasource();
            // Initialize returns the settings as JSON. For Numbers it is expected to add
            // FirstLineContainsHeaders as false, since that sheet's first line is data.
            string settings = datasource.Initialize("{\"File\":\"" + Workbook + "\",\"Sheet\":\"Numbers$\"}", false);

            Assert.Contains("\"FirstLineContainsHeaders\":false", settings);
            Assert.Equal(new[] { "F1", "F2" }, datasource.AutoCreateFields().Select(f => f.FieldLabel));
            // Preview is allowed here, unlike in the ADO datasource. A preview of 1 yields only
            // the first line, and on this sheet that line is a data row.
            datasource.PrepareForPreview(1);
            Assert.Equal("Frank Mulder", datasource.ReadNextData(1).Cast<Dictionary<string, string>>().Single()["F1"]);
        }

        [Theory]
        [InlineData("{\"Sheet\":\"Contacts$\"}", "Missing file property.")]
        [InlineData("{\"File\":\"WORKBOOK\"}", "Missing Sheet property.")]
        public void InitializeRefusesIncompleteSettings(string Settings, string Message)
        {
            // Throws, unlike ThrowsAny, needs exactly ArgumentException, and the whole message
            // must match.
            var ex = Assert.Throws<ArgumentException>(() => new ExcelADODatasource().Initialize(Settings.Replace("WORKBOOK", Workbook), true));

            Assert.Equal(Message, ex.Message);
        }

        [Fact]
        public void AFileThatDoesNotExistIsReported()
        {
            string missing = Workbook.Replace("contacts.xlsx", "missing.xlsx");

            // The two entry points report a missing file differently: Initialize lets
            // FileNotFoundException through, while GetInfo throws ReadDataFailedException with its
            // own message.
            Assert.Throws<FileNotFoundException>(() => new ExcelADODatasource().Initialize("{\"File\":\"" + missing + "\",\"Sheet\":\"Contacts$\"}", true));
            Assert.Contains("File does not exist", Assert.Throws<ReadDataFailedException>(() => new ExcelADODatasource().GetInfo("{\"File\":\"" + missing + "\"}")).Message);
        }
    }
}
