/*
 * Tests the ADO datasource through its IDatasource interface against a database server on
 * localhost, whose crm and shop catalogs must already hold the tables and rows the assertions
 * name. Each test builds a new datasource and passes its settings as a JSON string. The read test
 * follows the call order Initialize, AutoCreateFields, assigning DatasourceFields, PrepareForRead,
 * ReadNextData until FinishedReading, then Close. Other tests cover schema listing, phone field
 * detection and rejected settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BravaLor.Datasources.RUS2015.Exceptions;
using BravaLor.Datasources.RUS2015.Interface;
using BravaLor.Datasources.RUS2015.Support;
using Xunit;

namespace BravaLor.Datasources.ADO.RUS2015.Tests
{
    /// <summary>The ADO datasource against the sample database of stubs/crm.sql (stubs/setup.sh).</summary>
    public class ADODatasourceTests
    {
        /// <summary>
        /// Names no database and no login, so each test adds its own: appended to the string, or
        /// passed as separate UserID and Password settings.
        /// </summary>
        private const string Server = "Driver={MariaDB Unicode};Server=localhost";
        /// <summary>
        /// Extends Server with a database and a login, for tests that do not vary either.
        /// </summary>
        private const string Crm = Server + ";Database=crm;UID=rus2015;PWD=import";

        /// <summary>
        /// Maps each auto-created field's identifier to its detected type. ToDictionary throws on a
        /// duplicate identifier, so a query used here must give its columns unique aliases.
        /// </summary>
        private static Dictionary<string, DatasourceFieldType> fieldTypes(IDatasource Datasource)
        {
            return Datasource.AutoCreateFields().ToDictionary(f => f.Identifier, f => f.FieldType);
        }

        [Fact]
        public void GetInfoListsTheTablesAndViewsOfEachCatalog()
        {
            IDatasource datasource = new ADODatasource();
            // No DatabaseName or TableName is given, so GetInfo is expected to list every catalog
            // this login can reach, keyed by catalog name, with its tables and views in the
            // asserted order.
            var info = (ADOGetInfoResponse)datasource.GetInfo("{\"ConnectionString\":\"" + Server + ";UID=rus2015;PWD=import\"}");

            Assert.Equal(new[] { "contact_names", "contacts" }, info.Schema["crm"]);
            Assert.Equal(new[] { "orders" }, info.Schema["shop"]);
        }

        [Fact]
        public void ReadsTheMappedFieldsOfEveryRowInPortions()
        {
            IDatasource datasource = new ADODatasource();
            datasource.Initialize("{\"ConnectionString\":\"" + Server + ";UID=rus2015;PWD=import\",\"DatabaseName\":\"crm\",\"TableName\":\"contacts\"}", true);
            var fields = datasource.AutoCreateFields();
            Assert.Equal(new[] { "id", "name", "phone", "created" }, fields.Select(f => f.Identifier));
            // The count covers all five rows of contacts and does not depend on which fields are
            // mapped later.
            Assert.Equal(5, datasource.GetTotalRecords());

            // Dropping created from DatasourceFields before PrepareForRead is what keeps that
            // column out of every row dictionary checked at the end.
            datasource.DatasourceFields = fields.Where(f => f.Identifier != "created").ToList();
            datasource.PrepareForRead();
            var portions = new List<List<Dictionary<string, string>>>();
            while (!datasource.FinishedReading)
                portions.Add(datasource.ReadNextData(2).Cast<Dictionary<string, string>>().ToList());
            datasource.Close();

            Assert.Equal(new[] { 2, 2, 1 }, portions.Select(p => p.Count));
            var rows = portions.SelectMany(p => p).ToList();
            Assert.Equal(new[] { "1", "2", "3", "4", "5" }, rows.Select(r => r["id"]));
            // Values come back as strings keyed by field identifier, so the phone keeps its
            // leading zero and its hyphen.
            Assert.Equal("06-12345678", rows[1]["phone"]);
            Assert.All(rows, r => Assert.False(r.ContainsKey("created")));
        }

        [Fact]
        public void PreviewIsRefused()
        {
            IDatasource datasource = new ADODatasource();
            // Crm already names the database, so no DatabaseName setting is needed here. Only the
            // preview call is refused.
            datasource.Initialize("{\"ConnectionString\":\"" + Crm + "\",\"TableName\":\"contacts\"}", false);

            Assert.Equal("Preview is not supported.", Assert.Throws<NotSupportedException>(() => datasource.PrepareForPreview(10)).Message);
        }

        [Fact]
        public void PhoneNumbersAreDetectedByColumnNameAndByContent()
        {
            IDatasource datasource = new ADODatasource();
            // The aliases separate names from content. mobile_id holds phone numbers yet is
            // expected to stay Default. fax holds names yet is expected to be PhoneNumber. nummer
            // holds phone numbers and is expected to be PhoneNumber.
            datasource.Initialize("{\"ConnectionString\":\"" + Server + "\",\"UserID\":\"rus2015\",\"Password\":\"import\",\"Query\":\"SELECT id, phone AS mobile_id, name AS fax, phone AS nummer, created FROM crm.contacts\"}", true);

            var types = fieldTypes(datasource);

            Assert.Equal(DatasourceFieldType.Default, types["id"]);
            Assert.Equal(DatasourceFieldType.Default, types["mobile_id"]);
            Assert.Equal(DatasourceFieldType.PhoneNumber, types["fax"]);
            Assert.Equal(DatasourceFieldType.PhoneNumber, types["nummer"]);
            Assert.Equal(DatasourceFieldType.Default, types["created"]);
        }

        [Theory]
        [InlineData("{\"TableName\":\"contacts\"}", "ConnectionString")]
        [InlineData("{\"ConnectionString\":\"" + Crm + "\"}", "Missing Query or TableName")]
        [InlineData("{\"ConnectionString\":\"" + Crm + "\",\"Query\":\"DELETE FROM contacts\"}", "Invalid SQL SELECT command")]
        public void InitializeRefusesIncompleteSettings(string Settings, string Message)
        {
            // ThrowsAny also accepts subclasses of ArgumentException, and only part of the message
            // is checked.
            var ex = Assert.ThrowsAny<ArgumentException>(() => new ADODatasource().Initialize(Settings, true));

            Assert.Contains(Message, ex.Message);
        }

        [Fact]
        public void GetInfoReportsARefusedConnection()
        {
            // A wrong password must come out as DatasourceException, with the server's
            // access-denied text in its message.
            var ex = Assert.Throws<DatasourceException>(() => new ADODatasource().GetInfo("{\"ConnectionString\":\"" + Server + ";UID=rus2015;PWD=wrong\"}"));

            Assert.Contains("Access denied", ex.Message);
        }
    }
}
