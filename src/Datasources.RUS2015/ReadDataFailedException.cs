/*
 * A DatasourceException subtype carrying only a message, so it can be caught as either type.
 */
namespace BravaLor.Datasources.RUS2015.Exceptions
{
    public class ReadDataFailedException : DatasourceException
    {
        public ReadDataFailedException(string Message) : base(Message) { }
    }
}
