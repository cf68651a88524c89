/*
 * The base exception type for data-source errors, carrying only a message.
 */
using System;

namespace BravaLor.Datasources.RUS2015.Exceptions
{
    public class DatasourceException : Exception
    {
        public DatasourceException(string Message) : base(Message) { }
    }
}
