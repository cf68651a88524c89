/*
 * A command-line host that builds one of two plug-ins from its first argument, sends their Log and
 * ProgressInfo events to standard error, and runs one of three call sequences on the JSON given as
 * the third argument. info passes the JSON straight to GetInfo. read initializes for a full
 * import, creates the fields, counts the records, prepares, and then reads portions until
 * FinishedReading turns true. preview initializes without a full import and reads a single
 * portion. Results go to standard output as indented JSON, and the exit code is 2 for bad usage, 1
 * when a call throws and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BravaLor.Datasources.ADO.RUS2015;
using BravaLor.Datasources.ADO.RUS2015.Excel;
using BravaLor.Datasources.RUS2015.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DatasourceHost
{
    /// <summary>
    /// Does the host program's part: loads a plug-in through IDatasource and calls it.
    /// Usage: DatasourceHost &lt;ado|excel&gt; &lt;info|read|preview&gt; '&lt;json&gt;' [portion]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // If there are fewer than three arguments, or the plug-in name or command is unknown,
            // the program stops here before any plug-in is created.
            if (args.Length < 3 || (args[0] != "ado" && args[0] != "excel") || !new[] { "info", "read", "preview" }.Contains(args[1]))
            {
                Console.Error.WriteLine("Usage: DatasourceHost <ado|excel> <info|read|preview> '<json>' [portion]");
                return 2;
            }
            IDatasource datasource = args[0] == "ado" ? (IDatasource)new ADODatasource() : new ExcelADODatasource();
            datasource.Log += (level, message) => Console.Error.WriteLine($"[{level}] {message}");
            datasource.ProgressInfo += (message, count, total) => Console.Error.WriteLine($"[Progress] {message}: {count} of {total}");
            // The optional fourth argument sets the rows asked for per ReadNextData call and
            // defaults to 100; preview uses it as both the preview size and the portion.
            int portion = args.Length > 3 ? int.Parse(args[3]) : 100;
            try
            {
                switch (args[1])
                {
                    case "info":
                        print(datasource.GetInfo(args[2]));
                        break;
                    case "read":
                        datasource.Initialize(args[2], true);
                        var fields = datasource.AutoCreateFields();
                        int total = datasource.GetTotalRecords();
                        datasource.PrepareForRead();
                        var portions = new List<List<object>>();
                        // The loop ends only when the plug-in sets FinishedReading, which
                        // PrepareForRead has just reset to false.
                        while (!datasource.FinishedReading)
                            portions.Add(datasource.ReadNextData(portion).ToList());
                        datasource.Close();
                        print(new { Fields = fields, Total = total, Portions = portions, datasource.FinishedReading });
                        break;
                    case "preview":
                        datasource.Initialize(args[2], false);
                        var previewFields = datasource.AutoCreateFields();
                        datasource.PrepareForPreview(portion);
                        var rows = datasource.ReadNextData(portion).ToList();
                        datasource.Close();
                        print(new { Fields = previewFields, Rows = rows });
                        break;
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }

        private static void print(object Value)
        {
            // StringEnumConverter writes enum values by name instead of by number.
            Console.WriteLine(JsonConvert.SerializeObject(Value, Formatting.Indented, new StringEnumConverter()));
        }
    }
}
