using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// What a caller sends with every data operation: who calls, in which languages, and how the
    /// operation is to run. CurrentDBContext and CurrentOpContext are set on the server side and
    /// are not serialized.
    /// </summary>
    [DataContract]
    public class CallContext
    {
        /// <summary>
        /// Optional parts of a data operation a caller may ask for.
        /// </summary>
        [Flags]
        [DataContract]
        public enum FlowFeatures : int
        {
            [EnumMember]
            None = 0
            , [EnumMember]
            LinkedReference = 1
        }

        [DataMember]
        public string CallerID { get; set; }

        [DataMember]
        public string AcceptLanguages { get; set; }

        [DataMember]
        public bool DirectDataAccess { get; set; }

        [DataMember]
        public bool IgnoreInvalideItems { get; set; }

        [DataMember]
        public bool OverrideExisting { get; set; }

        [DataMember]
        public bool UpdateTransaction { get; set; }

        [DataMember]
        public bool IsPipedSqlReference { get; set; }

        [DataMember]
        public FlowFeatures Features { get; set; }

        [DataMember]
        public OperationResults OpResults { get; set; }

        /// <summary>
        /// The data source the operation runs against (the repository family).
        /// </summary>
        public object CurrentDBContext { get; set; }

        public object CurrentOpContext { get; set; }

        /// <summary>
        /// Filter expressions (IExpressionNode) that scope each entity set for this caller, keyed by
        /// the set name.
        /// </summary>
        public Dictionary<string, object> ContextFilters { get; set; }

        public object ContextFilterExpr(string setName)
        {
            object expr;
            return ContextFilters != null && ContextFilters.TryGetValue(setName, out expr) ? expr : null;
        }

        public bool AssertFlowFeature(FlowFeatures feature)
        {
            return (Features & feature) == feature;
        }

        /// <summary>
        /// The part of a cache key that depends on this context for the given set: results differ
        /// by language and by the filter that scopes the set.
        /// </summary>
        public string CacheKey(string setName)
        {
            object expr = ContextFilterExpr(setName);
            return setName + "|" + (AcceptLanguages ?? "") + "|" + (expr == null ? "" : expr.GetHashCode().ToString());
        }

        public string ToJson()
        {
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(CallContext));
            MemoryStream ms = new MemoryStream();
            ser.WriteObject(ms, this);
            return Encoding.UTF8.GetString(ms.ToArray());
        }
    }
}
