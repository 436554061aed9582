namespace GarreLix.RDB.Data.MembershipPlus
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public class SearchBoxOpEntity
    {
        /// <summary>
        /// Parameterless constructor kept for data contract deserialization.
        /// </summary>
        public SearchBoxOpEntity() { }
        /// <summary>
        /// this one aims to provide typical helper for predefined string formations
        /// </summary>
        /// <param name="code">the string that we would like to apply in our filter construction</param>
        /// <param name="title">display title of the operator</param>
        /// <param name="tooltip">gui helper</param>
        /// <param name="defaultop">whether this is the default operator</param>
        public SearchBoxOpEntity(string code, string title , string tooltip , bool defaultop = false)
        {
            // The title is stored as OpName_ and the code as OpCode_, so the argument order
            // differs from the property names.
            OpName_ = title;
            OpCode_ = code;
            OpTipStr = tooltip;
            OpIsDefault = defaultop;
        }

        /// <summary>
        /// name of the operator
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string OpName_
        {
            get;
            set;
        }
        /// <summary>
        /// Text that is put into the filter being built.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string OpCode_
        {
            get;
            set;
        }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string OpTipStr
        {
            get;
            set;
        }
        /// <summary>
        /// Marks the operator to use when none is chosen.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool OpIsDefault
        {
            get;
            set;
        }
    }
}
