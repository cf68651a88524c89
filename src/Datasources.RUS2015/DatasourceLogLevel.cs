/*
 * Levels passed with each Log event message; Trace is the zero value.
 */
namespace BravaLor.Datasources.RUS2015.Support
{
    public enum DatasourceLogLevel
    {
        Trace,
        Debug,
        DebugMedium,
        DebugExtended,
        Verbose,
        Test,
        Start,
        StartEndMethod,
        Error,
        Fatal
    }
}
