/*
 * Lists the entity sets as an int-backed enum whose members are all marked for the data contract;
 * the numbers follow declaration order from 0.
 */
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// One member per entity set of the data source; Unknown = 0 is no set.
    /// </summary>
    [DataContract]
    public enum EntitySetType : int
    {
        /// <summary>
        /// No member has an explicit value, so each is one more than the one above; for example,
        /// Communication is 3 and CommunicationType is 4. Inserting or reordering members shifts
        /// every later number, which matters wherever the int value is stored, while the data
        /// contract carries the member names.
        /// </summary>
        [EnumMember]
        Unknown = 0
        , [EnumMember]
        Announcement
        , [EnumMember]
        Application_
        , [EnumMember]
        Communication
        , [EnumMember]
        CommunicationType
        , [EnumMember]
        EventCalendar
        , [EnumMember]
        EventCalendarShareCircle
        , [EnumMember]
        EventType
        , [EnumMember]
        MemberCallback
        , [EnumMember]
        MemberNotification
        , [EnumMember]
        MemberNotificationType
        , [EnumMember]
        NotificationTaskSchedule
        , [EnumMember]
        Role
        , [EnumMember]
        ShortMessageAttachment
        , [EnumMember]
        ShortMessageAudience
        , [EnumMember]
        ShortMessage
        , [EnumMember]
        ShortMessageType
        , [EnumMember]
        SignalRHostState
        , [EnumMember]
        SignalRMessage
        , [EnumMember]
        UserAppMember
        , [EnumMember]
        UserAssociation
        , [EnumMember]
        UserAssociationType
        , [EnumMember]
        UserAssocInvitation
        , [EnumMember]
        UserDetail
        , [EnumMember]
        UserGroupAdminRole
        , [EnumMember]
        UserGroupMember
        , [EnumMember]
        UserGroup
        , [EnumMember]
        UserGroupType
        , [EnumMember]
        UserProfile
        , [EnumMember]
        UserProfileType
        , [EnumMember]
        User
        , [EnumMember]
        UsersInRole
        , [EnumMember]
        UsersRoleHistory
    }
}
