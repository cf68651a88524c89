/*
 * Names two ADO actions that Json.NET writes and reads as their EnumMember strings instead of
 * numbers.
 */
namespace BravaLor.Datasources.ADO.RUS2015 
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System.Runtime.Serialization;
    
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ADOActionType
    { 
        [EnumMember(Value = "OpenSchema")]
        OpenSchema,
        [EnumMember(Value = "ExecuteCommand")]
        ExecuteCommand
    }
}
