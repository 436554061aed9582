/*
 * Data contracts for service call results and caller identity. OperationResults carries a list of
 * message strings, and CallerCredentials carries a user name and password as plain strings.
 * ChangeOpResults pairs those messages with arrays of changed and conflicting entities. All
 * members are auto-properties with no defaults, so any member that is not set stays null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [DataContract]
    public class OperationResults
    {
        [DataMember]
        public List<string> OpMsgs { get; set; }

    }
    
    [DataContract]
    public class CallerCredentials
    {
        [DataMember]
        public string UserName_
        {
            get;
            set;
        }

        [DataMember]
        public string Password_
        {
            get;
            set;
        }

    }
    
    /// <summary>
    /// Entity is limited to reference types, and it is the element type of both arrays.
    /// </summary>
    [DataContract]
    public class ChangeOpResults<Entity> where Entity : class
    {
        [DataMember]
        public OperationResults OpMsgs{ get; set; }

        [DataMember]
        public Entity[] ChangedEntities { get; set; }

        [DataMember]
        public Entity[] ConflictEntities { get; set; }
    }
    
}
