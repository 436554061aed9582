/*
 * Builds the User node of a filter expression tree. The constructor fills the list of choices the
 * node offers: one typed predicate per Users column, one dotted lead per related set, and at top
 * level the sub-expression and negation entries. Choosing a dotted lead calls GetFilter, which
 * creates a nested filter for that relation and keeps it. ChainTrans wraps the first kept nested
 * filter in a LINQ Any call over the related collection. SqlChainTrans finds or adds a join node
 * for that filter and runs the filter's SQL under it. When no nested filter is kept, both
 * translators defer to the base class.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using System.Linq.Expressions;
using System.Linq;
using System.ComponentModel;

using GarreLix.RDB.Data.MembershipPlus.Resources;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Filter node for User entities. MemberOpts true builds the reduced form of the node, without
    /// the "(" and "!" entries, which is the same flag this class passes when GetFilter builds its
    /// own nested filters. All state specific to User lives in the option lists and in the 21
    /// nested-filter slots declared below.
    /// </summary>
    public class UserFilter : FilterExpr 
    {
        /// <summary>
        /// The full list of predicates for a node with no pending operator. The constructor fills
        /// it once, in display order: 20 column predicates, then 21 dotted navigation entries, then
        /// "(" and "!" only when MemberOpts is false. That gives 41 entries for a member filter and
        /// 43 for a top-level one. Options returns this list or _alterOptions, depending on
        /// operator state.
        /// </summary>
        List<PredicateMap> _options;

        /// <summary>
        /// A parameterless instance is a top-level filter, because it passes MemberOpts false and
        /// so keeps the "(" and "!" entries. Both CreateNew overloads build their copies through
        /// this constructor.
        /// </summary>
        public UserFilter() : this(false) {}

        /// <summary>
        /// Sets EntityType, fills _options and _alterOptions, and finally records MemberAccess.
        /// Every column entry follows one pattern: build a typed predicate for schema dbo, table
        /// Users and that column, set its Parent_ to this node, then wrap it in a PredicateMap
        /// whose lookup name and display text are both the column name. Navigation entries carry a
        /// null predicate; their display text is the dotted lead that IsParentAccess and GetFilter
        /// recognise.
        /// </summary>
        public UserFilter(bool MemberOpts)
        {
            // The node's entity type is fixed to User before any predicate is built. Each
            // predicate below is also handed typeof(User) directly, so the two agree.
            EntityType = typeof(User);

            // Entries are appended in statement order, so reordering the blocks below reorders the
            // list a consumer sees through Options.
            _options = new List<PredicateMap>();
            // xtd is reused for every map. Add stores the current reference, so pointing xtd at a
            // new PredicateMap afterwards leaves the entries already in the list unchanged.
            PredicateMap xtd;

            // The GUID key column is matched through a StringPredicate whose value type is String.
            // The next two lines record GUID and UniqueIdentifier NOT NULL as its xType_ and
            // dbType_. Both flags are false, as they are for Password, PasswordSalt and Username.
            StringPredicate x0 = new StringPredicate("dbo", "Users", typeof(User), typeof(System.String), "ID", "ID", false, false);
            x0.xType_ = "GUID";
            x0.dbType_ = "UniqueIdentifier NOT NULL";
            // Parent_ links a predicate back to this node. Every predicate built in this
            // constructor gets this assignment before it is wrapped in its map.
            x0.Parent_ = this;
            // PredicateMap receives, in order, the schema, the table, the lookup name, the display
            // text and the predicate. For column entries the lookup name and display text are the
            // same.
            xtd = new PredicateMap("dbo", "Users", "ID", "ID", x0);
            _options.Add(xtd);
            // x0 is reused for the next string column. Assigning a new StringPredicate to it does
            // not touch the ID predicate already held by its map.
            x0 = new StringPredicate("dbo", "Users", typeof(User), typeof(System.String), "Password", "Password", false, false);
            x0.xType_ = "String";
            x0.dbType_ = "NVarChar";
            x0.Parent_ = this;
            xtd = new PredicateMap("dbo", "Users", "Password", "Password", x0);
            _options.Add(xtd);
            // PasswordFormat accepts only the three values in the array. Its trailing argument is
            // false, while the Status entry below passes true with its own array. Both flags
            // before the array are false here.
            DiscreteValuePredicate<System.String> x1 = new DiscreteValuePredicate<System.String>("dbo", "Users", typeof(User), typeof(System.String), "PasswordFormat", "PasswordFormat", false, false, new System.String[] { "Clear", "Encrypted", "Hashed" }, false);
            // The discrete predicate gets its own StringPredicate over the same column as
            // ValueFilter. The two lines after it set that inner predicate's metadata through an
            // as-cast. The cast yields the object just stored because it is a StringPredicate, so
            // neither line sees null.
            x1.ValueFilter = new StringPredicate("dbo", "Users", typeof(User), typeof(System.String), "PasswordFormat", "PasswordFormat", false, false);
            (x1.ValueFilter as StringPredicate).xType_ = "String";
            (x1.ValueFilter as StringPredicate).dbType_ = "VarChar";
            // Parent_ is assigned only on the outer discrete predicate; this code gives the inner
            // ValueFilter no parent.
            x1.Parent_ = this;
            // The map wraps the discrete predicate x1, not its inner ValueFilter, so consumers of
            // the option list see the discrete form.
            xtd = new PredicateMap("dbo", "Users", "PasswordFormat", "PasswordFormat", x1);
            _options.Add(xtd);
            // PasswordQuestion passes true as the first flag. So do PasswordAnswer, FirstName,
            // LastName and every Nullable-typed column below. The second flag is true only for the
            // seven Nullable-typed entries: TimeZone, the two attempt counts, the two window
            // starts, LastLoginDate and LastPasswordChangedDate.
            x0 = new StringPredicate("dbo", "Users", typeof(User), typeof(System.String), "PasswordQuestion", "PasswordQuestion", true, false);
            x0.xType_ = "String";
            x0.dbType_ = "NVarChar";
            x0.Parent_ = this;
            xtd = new PredicateMap("dbo", "Users", "PasswordQuestion", "PasswordQuestion", x0);
            _options.Add(xtd);
            // PasswordAnswer repeats the PasswordQuestion settings: an NVarChar string column with
            // flags true and false.
            x0 = new StringPredicate("dbo", "Users", typeof(User), typeof(System.String), "PasswordAnswer", "PasswordAnswer", true, false);
            x0.xType_ = "String";
            x0.dbType_ = "NVarChar";
            x0.Parent_ = this;
            xtd = new PredicateMap("dbo", "Users", "PasswordAnswer", "PasswordAnswer", x0);
            _options.Add(xtd);
            // PasswordSalt returns to false for both flags, like Password.
            x0 = new StringPredicate("dbo", "Users", typeof(User), typeof(System.String), "PasswordSalt", "PasswordSalt", false, false);
            x0.xType_ = "String";
            x0.dbType_ = "NVarChar";
            x0.Parent_ = this;
            xtd = new PredicateMap("dbo", "Users", "PasswordSalt", "PasswordSalt", x0);
            _options.Add(xtd);
            // FirstName and LastName share the same settings: NVarChar string columns with the
            // first flag true and the second false.
            x0 = new StringPredicate("dbo", "Users", typeof(User), typeof(System.String), "FirstName", "FirstName", true, false);
            x0.xType_ = "String";
            x0.dbType_ = "NVarChar";
            x0.Parent_ = this;
            xtd = new PredicateMap("dbo", "Users", "FirstName", "FirstName", x0);
            _options.Add(xtd);
            x0 = new StringPredicate("dbo", "Users", typeof(User), typeof(System.String), "LastName", "LastName", true, false);
            x0.xType_ = "String";
            x0.dbType_ = "NVarChar";
            x0.Parent_ = this;
            xtd = new PredicateMap("dbo", "Users", "LastName", "LastName", x0);
            _options.Add(xtd);
            // CreateOn is the only non-nullable date column. DateTimeKind.Utc is passed to all
            // five DateTimePredicate instances built in this constructor, so every date column is
            // set up with the same kind.
            DateTimePredicate x2 = new DateTimePredicate("dbo", "Users", typeof(User), typeof(System.DateTime), "CreateOn", "CreateOn", false, false, DateTimeKind.Utc);
            x2.Parent_ = this;
            xtd = new PredicateMap("dbo", "Users", "CreateOn", "CreateOn", x2);
            _options.Add(xtd);
            // Username is a plain NVarChar string column, built like Password and PasswordSalt.
            x0 = new StringPredicate("dbo", "Users", typeof(User), typeof(System.String), "Username", "Username", false, false);
            x0.xType_ = "String";
            x0.dbType_ = "NVarChar";
            x0.Parent_ = this;
            xtd = new PredicateMap("dbo", "Users", "Username", "Username", x0);
            _options.Add(xtd);
            // IsAnonymous and IsApproved are the only Boolean columns. Both use BoolPredicate with
            // both flags false.
            BoolPredicate x3 = new BoolPredicate("dbo", "Users", typeof(User), typeof(System.Boolean), "IsAnonymous", "IsAnonymous", false, false);
            x3.Parent_ = this;
            xtd = new PredicateMap("dbo", "Users", "IsAnonymous", "IsAnonymous", x3);
            _options.Add(xtd);
            // x3 is reused for IsApproved. The IsAnonymous predicate stays in the map it was
            // already added to.
            x3 = new BoolPredicate("dbo", "Users", typeof(User),  typeof(System.Boolean), "IsApproved", "IsApproved", false, false);
            x3.Parent_ = this;
            xtd = new PredicateMap("dbo", "Users", "IsApproved", "IsApproved", x3);
            _options.Add(xtd);
            // Status is limited to OK, LockedOut and Expired, and passes true as its trailing
            // argument where PasswordFormat passes false. Like PasswordFormat, it pairs the
            // discrete list with a VarChar StringPredicate as its ValueFilter.
            DiscreteValuePredicate<System.String> x4 = new DiscreteValuePredicate<System.String>("dbo", "Users", typeof(User),  typeof(System.String), "Status", "Status", false, false, new System.String[] { "OK", "LockedOut", "Expired" }, true);
            x4.ValueFilter = new StringPredicate("dbo", "Users", typeof(User),  typeof(System.String), "Status", "Status", false, false);
            (x4.ValueFilter as StringPredicate).xType_ = "String";
            (x4.ValueFilter as StringPredicate).dbType_ = "VarChar";
            x4.Parent_ = this;
            // The Status map wraps x4, the discrete predicate, in the same way PasswordFormat
            // wraps x1.
            xtd = new PredicateMap("dbo", "Users", "Status", "Status", x4);
            _options.Add(xtd);
            // The parse delegate turns entered text into a nullable int. "42" gives 42, and " 7 "
            // gives 7 because Int32.TryParse accepts surrounding white space and a leading sign.
            // "3.5", "abc", the empty string and "99999999999" (outside Int32) all give null
            // instead of throwing.
            NumericPredicate x5 = new NumericPredicate("dbo", "Users", typeof(User), typeof(Nullable<System.Int32>), "TimeZone", "TimeZone", true, true, (v) => { int o; if (Int32.TryParse(v, out o)) return o; else return (Nullable<Int32>)null; });
            x5.Parent_ = this;
            xtd = new PredicateMap("dbo", "Users", "TimeZone", "TimeZone", x5);
            _options.Add(xtd);
            // FailedPasswordAnswerAttemptCount uses the same parse shape as TimeZone, so
            // non-integer or overflowing text again becomes null. Each NumericPredicate gets its
            // own lambda.
            x5 = new NumericPredicate("dbo", "Users", typeof(User), typeof(Nullable<System.Int32>), "FailedPasswordAnswerAttemptCount", "FailedPasswordAnswerAttemptCount", true, true, (v) => { int o; if (Int32.TryParse(v, out o)) return o; else return (Nullable<Int32>)null; });
            x5.Parent_ = this;
            xtd = new PredicateMap("dbo", "Users", "FailedPasswordAnswerAttemptCount", "FailedPasswordAnswerAttemptCount", x5);
            _options.Add(xtd);
            // The first Nullable date column. Its value type is Nullable<DateTime> where CreateOn
            // used DateTime, and both flags are true.
            x2 = new DateTimePredicate("dbo", "Users", typeof(User), typeof(Nullable<System.DateTime>), "FailedPasswordAnswerAttemptWindowStart", "FailedPasswordAnswerAttemptWindowStart", true, true, DateTimeKind.Utc);
            x2.Parent_ = this;
            xtd = new PredicateMap("dbo", "Users", "FailedPasswordAnswerAttemptWindowStart", "FailedPasswordAnswerAttemptWindowStart", x2);
            _options.Add(xtd);
            // FailedPasswordAttemptCount is the third and last NumericPredicate, with the same
            // delegate and flags as the other two.
            x5 = new NumericPredicate("dbo", "Users", typeof(User), typeof(Nullable<System.Int32>), "FailedPasswordAttemptCount", "FailedPasswordAttemptCount", true, true, (v) => { int o; if (Int32.TryParse(v, out o)) return o; else return (Nullable<Int32>)null; });
            x5.Parent_ = this;
            xtd = new PredicateMap("dbo", "Users", "FailedPasswordAttemptCount", "FailedPasswordAttemptCount", x5);
            _options.Add(xtd);
            // FailedPasswordAttemptWindowStart mirrors the answer-attempt window start above:
            // nullable, both flags true, kind Utc.
            x2 = new DateTimePredicate("dbo", "Users", typeof(User), typeof(Nullable<System.DateTime>), "FailedPasswordAttemptWindowStart", "FailedPasswordAttemptWindowStart", true, true, DateTimeKind.Utc);
            x2.Parent_ = this;
            xtd = new PredicateMap("dbo", "Users", "FailedPasswordAttemptWindowStart", "FailedPasswordAttemptWindowStart", x2);
            _options.Add(xtd);
            // LastLoginDate is built like the two window starts.
            x2 = new DateTimePredicate("dbo", "Users", typeof(User),  typeof(Nullable<System.DateTime>), "LastLoginDate", "LastLoginDate", true, true, DateTimeKind.Utc);
            x2.Parent_ = this;
            xtd = new PredicateMap("dbo", "Users", "LastLoginDate", "LastLoginDate", x2);
            _options.Add(xtd);
            // LastPasswordChangedDate is the last of the 20 column predicates. Everything after it
            // is navigation or grouping.
            x2 = new DateTimePredicate("dbo", "Users", typeof(User),  typeof(Nullable<System.DateTime>), "LastPasswordChangedDate", "LastPasswordChangedDate", true, true, DateTimeKind.Utc);
            x2.Parent_ = this;
            xtd = new PredicateMap("dbo", "Users", "LastPasswordChangedDate", "LastPasswordChangedDate", x2);
            _options.Add(xtd);
            // From here on every map has a null predicate and display text ending in a period.
            // That text is the lead later passed to IsParentAccess and GetFilter. The lookup name
            // is the same text with "Dot" in place of the period, as in "AnnouncementDot" for
            // "Announcement.".
            xtd = new PredicateMap("dbo", "Users", "AnnouncementDot", "Announcement.", null);
            _options.Add(xtd);
            xtd = new PredicateMap("dbo", "Users", "CommunicationDot", "Communication.", null);
            _options.Add(xtd);
            // EventCalendar is listed twice, once per link to the user. The suffix in the lead is
            // what GetFilter and both translators use to keep the UserID and CreatedUserID
            // relations apart.
            xtd = new PredicateMap("dbo", "Users", "EventCalendar_UserIDDot", "EventCalendar_UserID.", null);
            _options.Add(xtd);
            xtd = new PredicateMap("dbo", "Users", "EventCalendar_CreatedUserIDDot", "EventCalendar_CreatedUserID.", null);
            _options.Add(xtd);
            xtd = new PredicateMap("dbo", "Users", "MemberNotificationDot", "MemberNotification.", null);
            _options.Add(xtd);
            xtd = new PredicateMap("dbo", "Users", "NotificationTaskScheduleDot", "NotificationTaskSchedule.", null);
            _options.Add(xtd);
            xtd = new PredicateMap("dbo", "Users", "ShortMessageAudienceDot", "ShortMessageAudience.", null);
            _options.Add(xtd);
            // ShortMessage is reached by two leads, FromID and ToID. Each gets its own nested
            // filter slot and, in SqlChainTrans, its own join key.
            xtd = new PredicateMap("dbo", "Users", "ShortMessage_FromIDDot", "ShortMessage_FromID.", null);
            _options.Add(xtd);
            xtd = new PredicateMap("dbo", "Users", "ShortMessage_ToIDDot", "ShortMessage_ToID.", null);
            _options.Add(xtd);
            xtd = new PredicateMap("dbo", "Users", "UserAppMemberDot", "UserAppMember.", null);
            _options.Add(xtd);
            // UserAssociation and, just below, UserAssocInvitation each come as a From/To pair,
            // giving four distinct leads.
            xtd = new PredicateMap("dbo", "Users", "UserAssociation_FromUserIDDot", "UserAssociation_FromUserID.", null);
            _options.Add(xtd);
            xtd = new PredicateMap("dbo", "Users", "UserAssociation_ToUserIDDot", "UserAssociation_ToUserID.", null);
            _options.Add(xtd);
            xtd = new PredicateMap("dbo", "Users", "UserAssocInvitation_FromUserIDDot", "UserAssocInvitation_FromUserID.", null);
            _options.Add(xtd);
            xtd = new PredicateMap("dbo", "Users", "UserAssocInvitation_ToUserIDDot", "UserAssocInvitation_ToUserID.", null);
            _options.Add(xtd);
            xtd = new PredicateMap("dbo", "Users", "UserDetailDot", "UserDetail.", null);
            _options.Add(xtd);
            xtd = new PredicateMap("dbo", "Users", "UserGroupMemberDot", "UserGroupMember.", null);
            _options.Add(xtd);
            xtd = new PredicateMap("dbo", "Users", "UserProfileDot", "UserProfile.", null);
            _options.Add(xtd);
            // UsersInRole is reached by UserID and by AdminID, which later join on different
            // columns of UsersInRoles.
            xtd = new PredicateMap("dbo", "Users", "UsersInRole_UserIDDot", "UsersInRole_UserID.", null);
            _options.Add(xtd);
            xtd = new PredicateMap("dbo", "Users", "UsersInRole_AdminIDDot", "UsersInRole_AdminID.", null);
            _options.Add(xtd);
            // UsersRoleHistory has the UserID lead and, next, the OperatorID lead. These are the
            // last of the 21 navigation entries.
            xtd = new PredicateMap("dbo", "Users", "UsersRoleHistory_UserIDDot", "UsersRoleHistory_UserID.", null);
            _options.Add(xtd);
            xtd = new PredicateMap("dbo", "Users", "UsersRoleHistory_OperatorIDDot", "UsersRoleHistory_OperatorID.", null);
            _options.Add(xtd);
            // Grouping "(" is offered only at top level, so a nested member filter lists just
            // columns and navigation leads. The map has an empty lookup name and a null predicate
            // and is recognised by its display text.
            if (!MemberOpts)
            {
                // The display text "(" is how this entry is told apart from the negation entry,
                // since both share an empty lookup name.
                xtd = new PredicateMap("dbo", "Users", "", "(", null);
                xtd.Description = "Sub-expression";
                _options.Add(xtd);
            }
            if (!MemberOpts)
            {
                // Negation "!" follows the sub-expression entry, so "(" comes before "!" in the
                // full list. It is also absent for member filters.
                xtd = new PredicateMap("dbo", "Users", "", "!", null);
                xtd.Description = "Not";
                _options.Add(xtd);
            }

            // _alterOptions is the list Options returns once an operator is pending. A top-level
            // filter gets only the sub-expression entry here. A member filter leaves it empty, so
            // in that state Options yields no choices at all.
            _alterOptions = new List<PredicateMap>();
            if (!MemberOpts)
            {
                xtd = new PredicateMap("dbo", "Users", "", "(", null);
                xtd.Description = "Sub-expression";
                _alterOptions.Add(xtd);
            }
            // MemberAccess is set last and records the same flag that decided which grouping
            // entries went into both lists.
            MemberAccess = MemberOpts;
        }

        /// <summary>
        /// Protected, so derived filters can read or replace it. The field initializer leaves it
        /// null and the constructor sets it to typeof(User).
        /// </summary>
        protected Type EntityType = null;        

        /// <summary>
        /// One slot per navigation lead, 21 in all, each null until GetFilter creates it.
        /// ChainTrans and SqlChainTrans test the slots in this same declaration order and translate
        /// only the first non-null one. The Announcement slot joins on Announcements.CreatedUserID.
        /// </summary>
        AnnouncementFilter __Announcement = null;
        /// <summary>
        /// Protected accessor pair over the backing field with no added logic. Setting it to null
        /// makes both translators skip this relation and try the next slot.
        /// </summary>
        protected AnnouncementFilter _Announcement
        {
            get { return __Announcement; }
            set { __Announcement = value; }
        }
        /// <summary>
        /// The Communication slot joins Communications.UserID to Users.ID in SqlChainTrans.
        /// </summary>
        CommunicationFilter __Communication = null;
        protected CommunicationFilter _Communication
        {
            get { return __Communication; }
            set { __Communication = value; }
        }
        /// <summary>
        /// Two EventCalendarFilter slots exist because User rows link to EventCalendar by two keys.
        /// This one joins on UserID, the next on CreatedUserID.
        /// </summary>
        EventCalendarFilter __EventCalendar_UserID = null;
        protected EventCalendarFilter _EventCalendar_UserID
        {
            get { return __EventCalendar_UserID; }
            set { __EventCalendar_UserID = value; }
        }
        EventCalendarFilter __EventCalendar_CreatedUserID = null;
        protected EventCalendarFilter _EventCalendar_CreatedUserID
        {
            get { return __EventCalendar_CreatedUserID; }
            set { __EventCalendar_CreatedUserID = value; }
        }
        /// <summary>
        /// The MemberNotification slot joins MemberNotifications.UserID to Users.ID.
        /// </summary>
        MemberNotificationFilter __MemberNotification = null;
        protected MemberNotificationFilter _MemberNotification
        {
            get { return __MemberNotification; }
            set { __MemberNotification = value; }
        }
        /// <summary>
        /// The NotificationTaskSchedule slot joins NotificationTaskSchedules.AssignerID to
        /// Users.ID, not a UserID column.
        /// </summary>
        NotificationTaskScheduleFilter __NotificationTaskSchedule = null;
        protected NotificationTaskScheduleFilter _NotificationTaskSchedule
        {
            get { return __NotificationTaskSchedule; }
            set { __NotificationTaskSchedule = value; }
        }
        /// <summary>
        /// The ShortMessageAudience slot joins ShortMessageAudiences.UserID to Users.ID.
        /// </summary>
        ShortMessageAudienceFilter __ShortMessageAudience = null;
        protected ShortMessageAudienceFilter _ShortMessageAudience
        {
            get { return __ShortMessageAudience; }
            set { __ShortMessageAudience = value; }
        }
        /// <summary>
        /// ShortMessage is split by direction. This slot joins on ShortMessages.FromID; the next
        /// one joins on ToID.
        /// </summary>
        ShortMessageFilter __ShortMessage_FromID = null;
        protected ShortMessageFilter _ShortMessage_FromID
        {
            get { return __ShortMessage_FromID; }
            set { __ShortMessage_FromID = value; }
        }
        ShortMessageFilter __ShortMessage_ToID = null;
        protected ShortMessageFilter _ShortMessage_ToID
        {
            get { return __ShortMessage_ToID; }
            set { __ShortMessage_ToID = value; }
        }
        /// <summary>
        /// The UserAppMember slot joins UserAppMembers.UserID to Users.ID.
        /// </summary>
        UserAppMemberFilter __UserAppMember = null;
        protected UserAppMemberFilter _UserAppMember
        {
            get { return __UserAppMember; }
            set { __UserAppMember = value; }
        }
        /// <summary>
        /// The UserAssociation pair joins UserAssociations on FromUserID here and on ToUserID in
        /// the next slot.
        /// </summary>
        UserAssociationFilter __UserAssociation_FromUserID = null;
        protected UserAssociationFilter _UserAssociation_FromUserID
        {
            get { return __UserAssociation_FromUserID; }
            set { __UserAssociation_FromUserID = value; }
        }
        UserAssociationFilter __UserAssociation_ToUserID = null;
        protected UserAssociationFilter _UserAssociation_ToUserID
        {
            get { return __UserAssociation_ToUserID; }
            set { __UserAssociation_ToUserID = value; }
        }
        /// <summary>
        /// The UserAssocInvitation pair joins UserAssocInvitations on FromUserID here and on
        /// ToUserID in the next slot.
        /// </summary>
        UserAssocInvitationFilter __UserAssocInvitation_FromUserID = null;
        protected UserAssocInvitationFilter _UserAssocInvitation_FromUserID
        {
            get { return __UserAssocInvitation_FromUserID; }
            set { __UserAssocInvitation_FromUserID = value; }
        }
        UserAssocInvitationFilter __UserAssocInvitation_ToUserID = null;
        protected UserAssocInvitationFilter _UserAssocInvitation_ToUserID
        {
            get { return __UserAssocInvitation_ToUserID; }
            set { __UserAssocInvitation_ToUserID = value; }
        }
        /// <summary>
        /// UserDetail, UserGroupMember and UserProfile each have a single slot, and each joins on
        /// UserID.
        /// </summary>
        UserDetailFilter __UserDetail = null;
        protected UserDetailFilter _UserDetail
        {
            get { return __UserDetail; }
            set { __UserDetail = value; }
        }
        UserGroupMemberFilter __UserGroupMember = null;
        protected UserGroupMemberFilter _UserGroupMember
        {
            get { return __UserGroupMember; }
            set { __UserGroupMember = value; }
        }
        UserProfileFilter __UserProfile = null;
        protected UserProfileFilter _UserProfile
        {
            get { return __UserProfile; }
            set { __UserProfile = value; }
        }
        /// <summary>
        /// The UsersInRole pair joins UsersInRoles on UserID here and on AdminID in the next slot.
        /// </summary>
        UsersInRoleFilter __UsersInRole_UserID = null;
        protected UsersInRoleFilter _UsersInRole_UserID
        {
            get { return __UsersInRole_UserID; }
            set { __UsersInRole_UserID = value; }
        }
        UsersInRoleFilter __UsersInRole_AdminID = null;
        protected UsersInRoleFilter _UsersInRole_AdminID
        {
            get { return __UsersInRole_AdminID; }
            set { __UsersInRole_AdminID = value; }
        }
        /// <summary>
        /// The UsersRoleHistory pair joins UsersRoleHistories on UserID here and on OperatorID in
        /// the last slot.
        /// </summary>
        UsersRoleHistoryFilter __UsersRoleHistory_UserID = null;
        protected UsersRoleHistoryFilter _UsersRoleHistory_UserID
        {
            get { return __UsersRoleHistory_UserID; }
            set { __UsersRoleHistory_UserID = value; }
        }
        UsersRoleHistoryFilter __UsersRoleHistory_OperatorID = null;
        protected UsersRoleHistoryFilter _UsersRoleHistory_OperatorID
        {
            get { return __UsersRoleHistory_OperatorID; }
            set { __UsersRoleHistory_OperatorID = value; }
        }

        /// <summary>
        /// Returns a new, empty User filter that copies only EOF from this node. Nested filters,
        /// options state and any chosen predicate are not carried over. The parameterless
        /// constructor is used, so the copy always has the top-level option list.
        /// </summary>
        public override IExpressionNode CreateNew()
        {
            return new UserFilter() { EOF = this.EOF };
        }

        /// <summary>
        /// Like CreateNew, but also sets IsHost from the argument. EOF is copied in the same way,
        /// and nothing else is.
        /// </summary>
        public override FilterExpr CreateNew(bool host)
        {
            return new UserFilter() { IsHost = host, EOF = this.EOF }; ;
        }
        /// <summary>
        /// Chooses the list on every read. With childUop set, or with Uop set on a node that is not
        /// a group, it returns _alterOptions; otherwise it returns _options. Example: a member
        /// filter (MemberOpts true) with Uop set and IsGroup false gets an empty list, because its
        /// _alterOptions received no entries.
        /// </summary>
        public override List<PredicateMap> Options
        {
            get
            {
                return (childUop != null || ((Uop != null) && !IsGroup)) ? _alterOptions : _options;
            }
        }

        /// <summary>
        /// True exactly for the 21 dotted leads that GetFilter handles; the same 21 texts are added
        /// as navigation entries in the constructor. C# string equality is ordinal and
        /// case-sensitive, so "userdetail." or "UserDetail" without the period returns false. Null
        /// also returns false.
        /// </summary>
        public override bool IsParentAccess(string Lead)
        {
			return ((((((Lead == "Announcement.") || (Lead == "Communication.")) || (Lead == "EventCalendar_UserID.")) || (Lead == "EventCalendar_CreatedUserID.")) || (Lead == "MemberNotification.")) || (Lead == "NotificationTaskSchedule.")) || (Lead == "ShortMessageAudience.") ||
				(Lead == "ShortMessage_FromID.") || (Lead == "ShortMessage_ToID.") || (Lead == "UserAppMember.") || (Lead == "UserAssociation_FromUserID.") || (Lead == "UserAssociation_ToUserID.") ||
				(Lead == "UserAssocInvitation_FromUserID.") || (Lead == "UserAssocInvitation_ToUserID.") || (Lead == "UserDetail.") || (Lead == "UserGroupMember.") || (Lead == "UserProfile.") ||
				(Lead == "UsersInRole_UserID.") || (Lead == "UsersInRole_AdminID.") || (Lead == "UsersRoleHistory_UserID.") || (Lead == "UsersRoleHistory_OperatorID.");
        }

        /// <summary>
        /// Maps a dotted lead to the nested filter for that relation. On first request it creates
        /// the filter with MemberOpts true, so the filter lacks "(" and "!", and points its
        /// OutterExpr back at this node. Later calls with the same lead return that same instance,
        /// so conditions added to it build up. Any other lead, including a bare column name,
        /// returns null.
        /// </summary>
        public override IExpressionNode GetFilter(string Lead)
        {
            // Every case follows one create-once pattern and differs only in the slot and the
            // filter type. A lead with no case falls through to the null return after the switch.
            switch (Lead)
            {
                case "Announcement.":
					// The null check keeps the nested filter across calls. Without it, each call
					// would replace the filter and discard whatever had been built inside it.
					if (_Announcement == null)
					{
						_Announcement = new AnnouncementFilter(true);
						// OutterExpr is set before the first return, so a caller never receives a
						// nested filter without its link to this node.
						_Announcement.OutterExpr = this;
					}
					return _Announcement;
                case "Communication.":
					if (_Communication == null)
					{
						_Communication = new CommunicationFilter(true);
						_Communication.OutterExpr = this;
					}
					return _Communication;
                // Both EventCalendar leads build an EventCalendarFilter but store it in separate
                // slots, so conditions under one lead never show up under the other.
                case "EventCalendar_UserID.":
					if (_EventCalendar_UserID == null)
					{
						_EventCalendar_UserID = new EventCalendarFilter(true);
						_EventCalendar_UserID.OutterExpr = this;
					}
					return _EventCalendar_UserID;
                case "EventCalendar_CreatedUserID.":
					if (_EventCalendar_CreatedUserID == null)
					{
						_EventCalendar_CreatedUserID = new EventCalendarFilter(true);
						_EventCalendar_CreatedUserID.OutterExpr = this;
					}
					return _EventCalendar_CreatedUserID;
                case "MemberNotification.":
					if (_MemberNotification == null)
					{
						_MemberNotification = new MemberNotificationFilter(true);
						_MemberNotification.OutterExpr = this;
					}
					return _MemberNotification;
                case "NotificationTaskSchedule.":
					if (_NotificationTaskSchedule == null)
					{
						_NotificationTaskSchedule = new NotificationTaskScheduleFilter(true);
						_NotificationTaskSchedule.OutterExpr = this;
					}
					return _NotificationTaskSchedule;
                case "ShortMessageAudience.":
					if (_ShortMessageAudience == null)
					{
						_ShortMessageAudience = new ShortMessageAudienceFilter(true);
						_ShortMessageAudience.OutterExpr = this;
					}
					return _ShortMessageAudience;
                // The two ShortMessage leads likewise share a filter type, ShortMessageFilter, but
                // keep separate instances.
                case "ShortMessage_FromID.":
					if (_ShortMessage_FromID == null)
					{
						_ShortMessage_FromID = new ShortMessageFilter(true);
						_ShortMessage_FromID.OutterExpr = this;
					}
					return _ShortMessage_FromID;
                case "ShortMessage_ToID.":
					if (_ShortMessage_ToID == null)
					{
						_ShortMessage_ToID = new ShortMessageFilter(true);
						_ShortMessage_ToID.OutterExpr = this;
					}
					return _ShortMessage_ToID;
                case "UserAppMember.":
					if (_UserAppMember == null)
					{
						_UserAppMember = new UserAppMemberFilter(true);
						_UserAppMember.OutterExpr = this;
					}
					return _UserAppMember;
                // UserAssociation From and To each get their own UserAssociationFilter. The same
                // holds for the two invitation leads that follow.
                case "UserAssociation_FromUserID.":
					if (_UserAssociation_FromUserID == null)
					{
						_UserAssociation_FromUserID = new UserAssociationFilter(true);
						_UserAssociation_FromUserID.OutterExpr = this;
					}
					return _UserAssociation_FromUserID;
                case "UserAssociation_ToUserID.":
					if (_UserAssociation_ToUserID == null)
					{
						_UserAssociation_ToUserID = new UserAssociationFilter(true);
						_UserAssociation_ToUserID.OutterExpr = this;
					}
					return _UserAssociation_ToUserID;
                case "UserAssocInvitation_FromUserID.":
					if (_UserAssocInvitation_FromUserID == null)
					{
						_UserAssocInvitation_FromUserID = new UserAssocInvitationFilter(true);
						_UserAssocInvitation_FromUserID.OutterExpr = this;
					}
					return _UserAssocInvitation_FromUserID;
                case "UserAssocInvitation_ToUserID.":
					if (_UserAssocInvitation_ToUserID == null)
					{
						_UserAssocInvitation_ToUserID = new UserAssocInvitationFilter(true);
						_UserAssocInvitation_ToUserID.OutterExpr = this;
					}
					return _UserAssocInvitation_ToUserID;
                case "UserDetail.":
					if (_UserDetail == null)
					{
						_UserDetail = new UserDetailFilter(true);
						_UserDetail.OutterExpr = this;
					}
					return _UserDetail;
                case "UserGroupMember.":
					if (_UserGroupMember == null)
					{
						_UserGroupMember = new UserGroupMemberFilter(true);
						_UserGroupMember.OutterExpr = this;
					}
					return _UserGroupMember;
                case "UserProfile.":
					if (_UserProfile == null)
					{
						_UserProfile = new UserProfileFilter(true);
						_UserProfile.OutterExpr = this;
					}
					return _UserProfile;
                // UsersInRole_UserID and UsersInRole_AdminID each get their own UsersInRoleFilter.
                case "UsersInRole_UserID.":
					if (_UsersInRole_UserID == null)
					{
						_UsersInRole_UserID = new UsersInRoleFilter(true);
						_UsersInRole_UserID.OutterExpr = this;
					}
					return _UsersInRole_UserID;
                case "UsersInRole_AdminID.":
					if (_UsersInRole_AdminID == null)
					{
						_UsersInRole_AdminID = new UsersInRoleFilter(true);
						_UsersInRole_AdminID.OutterExpr = this;
					}
					return _UsersInRole_AdminID;
                // The UsersRoleHistory pair is the last case. Both build a UsersRoleHistoryFilter
                // and store it in separate slots.
                case "UsersRoleHistory_UserID.":
					if (_UsersRoleHistory_UserID == null)
					{
						_UsersRoleHistory_UserID = new UsersRoleHistoryFilter(true);
						_UsersRoleHistory_UserID.OutterExpr = this;
					}
					return _UsersRoleHistory_UserID;
                case "UsersRoleHistory_OperatorID.":
					if (_UsersRoleHistory_OperatorID == null)
					{
						_UsersRoleHistory_OperatorID = new UsersRoleHistoryFilter(true);
						_UsersRoleHistory_OperatorID.OutterExpr = this;
					}
					return _UsersRoleHistory_OperatorID;
            
            }
            // Reached only for leads with no case. The caller receives null, not an exception.
            return null;
        }

		/// <summary>
		/// Builds a LINQ test for whether any related row matches the nested filter. For the first
		/// non-null slot, it reads the collection member named after the relation plus "Enum" from
		/// d, or from p when p is given. It turns the nested filter into a lambda over a new
		/// parameter x and wraps both in Any. Example: with only _UserDetail set and p null, the
		/// result is Enumerable.Any(d.UserDetailEnum, x =&gt; ...), or Queryable.Any when that
		/// member's type implements IQueryable.
		/// </summary>
		public override Expression ChainTrans(Expression d, Expression p, bool translatestr, out string strexpr)
        {
            // Shared by all branches. Only one branch runs per call, and it assigns every local
            // before reading it.
            MemberExpression cx;
            bool jt;
            string cex;
            ParameterExpression q2;
            Expression qe;
            LambdaExpression lmd;
            Expression mex;
            System.Reflection.MethodInfo[] ars;
            System.Reflection.MethodInfo gm;
            MethodCallExpression anyCall;

            // The else-if chain means only the first non-null slot in this order is translated. If
            // several slots are filled, the later ones are not reached in this call.
            if (_Announcement != null)
            {
                // When p is supplied, it is replaced by its own AnnouncementEnum member, and that
                // member becomes the Any source. d is still read on the next line.
                if (p != null) p = Expression.PropertyOrField(p, "AnnouncementEnum");
                // cx is built even when p supplies the source, because cx's type is what decides
                // which Any overload is used.
                cx = Expression.PropertyOrField(d, "AnnouncementEnum");
                // Type.Name of a generic interface carries an arity suffix, so only the
                // non-generic IQueryable name matches. Any IQueryable<T> also implements that
                // interface, so a queryable collection is still detected.
                jt = cx.Type.GetInterfaces().Where(t => (t.Name == "IQueryable")).Any();

                // A new parameter for this branch. Handing it to the nested filter makes the body
                // the filter returns refer to this same parameter, which the lambda then binds.
                q2 = Expression.Parameter(typeof(Announcement), "x");
                // The nested filter builds the predicate body over x. Its text form comes back in
                // cex and is used only for strexpr.
                qe = _Announcement.Output(q2, null, translatestr, out cex);

                // Typed as Func<Announcement, bool>, so its Type fits Enumerable.Any directly.
                // Expression.Call quotes it when the Queryable overload expects
                // Expression<Func<...>>.
                lmd = Expression.Lambda<Func<Announcement, bool>>(qe, new ParameterExpression[] { q2 });

                // mex is the Any source: the member read from p when p was given, otherwise the
                // member read from d.
                mex = p == null ? cx : p;
                if (!jt)
                {
                    // Finds Enumerable.Any(source, predicate) by its shape: generic, two
                    // parameters, first IEnumerable<>, second Func<,>. The one-argument Any is
                    // ruled out by the parameter count. Single requires exactly one match and
                    // throws otherwise.
                    ars  = typeof(System.Linq.Enumerable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                        .Single().MakeGenericMethod(new Type[] { typeof(Announcement) });
                }
                else
                {
                    // The Queryable branch matches IQueryable<> and Expression<> instead. That
                    // picks Queryable.Any(source, Expression<Func<T,bool>>), which hands the
                    // predicate to the query provider as an expression tree instead of a delegate.
                    ars = typeof(System.Linq.Queryable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                        .Single().MakeGenericMethod(new Type[] { typeof(Announcement) });
                }

                // The instance argument is null because Any is a static extension method. The
                // source and the lambda are passed as its two arguments.
                anyCall = Expression.Call(null, gm, new Expression[] { mex, lmd });

                // MemberAccessFmt receives the translated resource for "Announcement" and the
                // nested text. When translatestr is false, strexpr is the empty string.
                strexpr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("Announcement"), cex) : "";
                return anyCall;
            }
            else if (_Communication != null)
            {
                // Reached only when _Announcement is null. Same steps as above, with
                // CommunicationEnum as the source and Communication as the element type of both x
                // and the Any overload.
                if (p != null) p = Expression.PropertyOrField(p, "CommunicationEnum");
                cx = Expression.PropertyOrField(d, "CommunicationEnum");
                jt = cx.Type.GetInterfaces().Where(t => (t.Name == "IQueryable")).Any();

                q2 = Expression.Parameter(typeof(Communication), "x");
                // The Communication nested filter writes its text into cex only as far as its own
                // translatestr handling allows; here the same flag is passed down.
                qe = _Communication.Output(q2, null, translatestr, out cex);

                lmd = Expression.Lambda<Func<Communication, bool>>(qe, new ParameterExpression[] { q2 });

                mex = p == null ? cx : p;
                if (!jt)
                {
                    ars  = typeof(System.Linq.Enumerable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                        .Single().MakeGenericMethod(new Type[] { typeof(Communication) });
                }
                else
                {
                    ars = typeof(System.Linq.Queryable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                        .Single().MakeGenericMethod(new Type[] { typeof(Communication) });
                }

                anyCall = Expression.Call(null, gm, new Expression[] { mex, lmd });

                // The resource key is the relation name without the period, "Communication", the
                // same as the lead minus its trailing dot.
                strexpr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("Communication"), cex) : "";
                return anyCall;
            }
            else if (_EventCalendar_UserID != null)
            {
                // Both EventCalendar branches build an Any over EventCalendar rows. This one reads
                // EventCalendar_UserIDEnum; the next reads EventCalendar_CreatedUserIDEnum.
                if (p != null) p = Expression.PropertyOrField(p, "EventCalendar_UserIDEnum");
                cx = Expression.PropertyOrField(d, "EventCalendar_UserIDEnum");
                jt = cx.Type.GetInterfaces().Where(t => (t.Name == "IQueryable")).Any();

                // The element type is EventCalendar in both calendar branches, so the Any overload
                // is made generic over the same type twice.
                q2 = Expression.Parameter(typeof(EventCalendar), "x");
                qe = _EventCalendar_UserID.Output(q2, null, translatestr, out cex);

                lmd = Expression.Lambda<Func<EventCalendar, bool>>(qe, new ParameterExpression[] { q2 });

                mex = p == null ? cx : p;
                if (!jt)
                {
                    ars  = typeof(System.Linq.Enumerable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                        .Single().MakeGenericMethod(new Type[] { typeof(EventCalendar) });
                }
                else
                {
                    ars = typeof(System.Linq.Queryable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                        .Single().MakeGenericMethod(new Type[] { typeof(EventCalendar) });
                }

                anyCall = Expression.Call(null, gm, new Expression[] { mex, lmd });

                strexpr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("EventCalendar_UserID"), cex) : "";
                return anyCall;
            }
            else if (_EventCalendar_CreatedUserID != null)
            {
                // Reached only when _EventCalendar_UserID is also null. A node holding filters
                // under both calendar leads translates only the UserID one in a given call.
                if (p != null) p = Expression.PropertyOrField(p, "EventCalendar_CreatedUserIDEnum");
                cx = Expression.PropertyOrField(d, "EventCalendar_CreatedUserIDEnum");
                jt = cx.Type.GetInterfaces().Where(t => (t.Name == "IQueryable")).Any();

                q2 = Expression.Parameter(typeof(EventCalendar), "x");
                qe = _EventCalendar_CreatedUserID.Output(q2, null, translatestr, out cex);

                lmd = Expression.Lambda<Func<EventCalendar, bool>>(qe, new ParameterExpression[] { q2 });

                mex = p == null ? cx : p;
                if (!jt)
                {
                    ars  = typeof(System.Linq.Enumerable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                        .Single().MakeGenericMethod(new Type[] { typeof(EventCalendar) });
                }
                else
                {
                    ars = typeof(System.Linq.Queryable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                        .Single().MakeGenericMethod(new Type[] { typeof(EventCalendar) });
                }

                anyCall = Expression.Call(null, gm, new Expression[] { mex, lmd });

                // The text form uses the resource key "EventCalendar_CreatedUserID", which keeps
                // it distinguishable from the UserID calendar text.
                strexpr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("EventCalendar_CreatedUserID"), cex) : "";
                return anyCall;
            }
            else if (_MemberNotification != null)
            {
                // The MemberNotification branch reads MemberNotificationEnum, and its lambda is
                // typed over MemberNotification.
                if (p != null) p = Expression.PropertyOrField(p, "MemberNotificationEnum");
                cx = Expression.PropertyOrField(d, "MemberNotificationEnum");
                jt = cx.Type.GetInterfaces().Where(t => (t.Name == "IQueryable")).Any();

                q2 = Expression.Parameter(typeof(MemberNotification), "x");
                qe = _MemberNotification.Output(q2, null, translatestr, out cex);

                lmd = Expression.Lambda<Func<MemberNotification, bool>>(qe, new ParameterExpression[] { q2 });

                mex = p == null ? cx : p;
                if (!jt)
                {
                    ars  = typeof(System.Linq.Enumerable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                        .Single().MakeGenericMethod(new Type[] { typeof(MemberNotification) });
                }
                else
                {
                    ars = typeof(System.Linq.Queryable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                        .Single().MakeGenericMethod(new Type[] { typeof(MemberNotification) });
                }

                anyCall = Expression.Call(null, gm, new Expression[] { mex, lmd });

                strexpr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("MemberNotification"), cex) : "";
                return anyCall;
            }
            else if (_NotificationTaskSchedule != null)
            {
                // The NotificationTaskSchedule branch reads NotificationTaskScheduleEnum. Its
                // collection type alone decides between the Enumerable and Queryable overloads.
                if (p != null) p = Expression.PropertyOrField(p, "NotificationTaskScheduleEnum");
                cx = Expression.PropertyOrField(d, "NotificationTaskScheduleEnum");
                jt = cx.Type.GetInterfaces().Where(t => (t.Name == "IQueryable")).Any();

                q2 = Expression.Parameter(typeof(NotificationTaskSchedule), "x");
                qe = _NotificationTaskSchedule.Output(q2, null, translatestr, out cex);

                lmd = Expression.Lambda<Func<NotificationTaskSchedule, bool>>(qe, new ParameterExpression[] { q2 });

                mex = p == null ? cx : p;
                if (!jt)
                {
                    ars  = typeof(System.Linq.Enumerable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                        .Single().MakeGenericMethod(new Type[] { typeof(NotificationTaskSchedule) });
                }
                else
                {
                    ars = typeof(System.Linq.Queryable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                        .Single().MakeGenericMethod(new Type[] { typeof(NotificationTaskSchedule) });
                }

                anyCall = Expression.Call(null, gm, new Expression[] { mex, lmd });

                strexpr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("NotificationTaskSchedule"), cex) : "";
                return anyCall;
            }
            else if (_ShortMessageAudience != null)
            {
                // The ShortMessageAudience branch reads ShortMessageAudienceEnum, with
                // ShortMessageAudience as the element type.
                if (p != null) p = Expression.PropertyOrField(p, "ShortMessageAudienceEnum");
                cx = Expression.PropertyOrField(d, "ShortMessageAudienceEnum");
                jt = cx.Type.GetInterfaces().Where(t => (t.Name == "IQueryable")).Any();

                q2 = Expression.Parameter(typeof(ShortMessageAudience), "x");
                qe = _ShortMessageAudience.Output(q2, null, translatestr, out cex);

                lmd = Expression.Lambda<Func<ShortMessageAudience, bool>>(qe, new ParameterExpression[] { q2 });

                mex = p == null ? cx : p;
                if (!jt)
                {
                    ars  = typeof(System.Linq.Enumerable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                        .Single().MakeGenericMethod(new Type[] { typeof(ShortMessageAudience) });
                }
                else
                {
                    ars = typeof(System.Linq.Queryable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                        .Single().MakeGenericMethod(new Type[] { typeof(ShortMessageAudience) });
                }

                anyCall = Expression.Call(null, gm, new Expression[] { mex, lmd });

                strexpr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("ShortMessageAudience"), cex) : "";
                return anyCall;
            }
            else if (_ShortMessage_FromID != null)
            {
                // The ShortMessage pair reads ShortMessage_FromIDEnum here and
                // ShortMessage_ToIDEnum in the next branch. Both lambdas are typed over
                // ShortMessage.
                if (p != null) p = Expression.PropertyOrField(p, "ShortMessage_FromIDEnum");
                cx = Expression.PropertyOrField(d, "ShortMessage_FromIDEnum");
                jt = cx.Type.GetInterfaces().Where(t => (t.Name == "IQueryable")).Any();

                q2 = Expression.Parameter(typeof(ShortMessage), "x");
                qe = _ShortMessage_FromID.Output(q2, null, translatestr, out cex);

                lmd = Expression.Lambda<Func<ShortMessage, bool>>(qe, new ParameterExpression[] { q2 });

                mex = p == null ? cx : p;
                if (!jt)
                {
                    ars  = typeof(System.Linq.Enumerable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                        .Single().MakeGenericMethod(new Type[] { typeof(ShortMessage) });
                }
                else
                {
                    ars = typeof(System.Linq.Queryable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                        .Single().MakeGenericMethod(new Type[] { typeof(ShortMessage) });
                }

                anyCall = Expression.Call(null, gm, new Expression[] { mex, lmd });

                strexpr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("ShortMessage_FromID"), cex) : "";
                return anyCall;
            }
            else if (_ShortMessage_ToID != null)
            {
                // Reached only when every earlier slot, including _ShortMessage_FromID, is null.
                if (p != null) p = Expression.PropertyOrField(p, "ShortMessage_ToIDEnum");
                cx = Expression.PropertyOrField(d, "ShortMessage_ToIDEnum");
                jt = cx.Type.GetInterfaces().Where(t => (t.Name == "IQueryable")).Any();

                q2 = Expression.Parameter(typeof(ShortMessage), "x");
                qe = _ShortMessage_ToID.Output(q2, null, translatestr, out cex);

                lmd = Expression.Lambda<Func<ShortMessage, bool>>(qe, new ParameterExpression[] { q2 });

                mex = p == null ? cx : p;
                if (!jt)
                {
                    ars  = typeof(System.Linq.Enumerable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                        .Single().MakeGenericMethod(new Type[] { typeof(ShortMessage) });
                }
                else
                {
                    ars = typeof(System.Linq.Queryable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                        .Single().MakeGenericMethod(new Type[] { typeof(ShortMessage) });
                }

                anyCall = Expression.Call(null, gm, new Expression[] { mex, lmd });

                strexpr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("ShortMessage_ToID"), cex) : "";
                return anyCall;
            }
            else if (_UserAppMember != null)
            {
                // The UserAppMember branch reads UserAppMemberEnum, and its lambda is typed over
                // UserAppMember.
                if (p != null) p = Expression.PropertyOrField(p, "UserAppMemberEnum");
                cx = Expression.PropertyOrField(d, "UserAppMemberEnum");
                jt = cx.Type.GetInterfaces().Where(t => (t.Name == "IQueryable")).Any();

                q2 = Expression.Parameter(typeof(UserAppMember), "x");
                qe = _UserAppMember.Output(q2, null, translatestr, out cex);

                lmd = Expression.Lambda<Func<UserAppMember, bool>>(qe, new ParameterExpression[] { q2 });

                mex = p == null ? cx : p;
                if (!jt)
                {
                    ars  = typeof(System.Linq.Enumerable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                        .Single().MakeGenericMethod(new Type[] { typeof(UserAppMember) });
                }
                else
                {
                    ars = typeof(System.Linq.Queryable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                        .Single().MakeGenericMethod(new Type[] { typeof(UserAppMember) });
                }

                anyCall = Expression.Call(null, gm, new Expression[] { mex, lmd });

                strexpr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserAppMember"), cex) : "";
                return anyCall;
            }
            else if (_UserAssociation_FromUserID != null)
            {
                // The UserAssociation pair reads UserAssociation_FromUserIDEnum here and
                // UserAssociation_ToUserIDEnum next, both over UserAssociation rows.
                if (p != null) p = Expression.PropertyOrField(p, "UserAssociation_FromUserIDEnum");
                cx = Expression.PropertyOrField(d, "UserAssociation_FromUserIDEnum");
                jt = cx.Type.GetInterfaces().Where(t => (t.Name == "IQueryable")).Any();

                q2 = Expression.Parameter(typeof(UserAssociation), "x");
                qe = _UserAssociation_FromUserID.Output(q2, null, translatestr, out cex);

                lmd = Expression.Lambda<Func<UserAssociation, bool>>(qe, new ParameterExpression[] { q2 });

                mex = p == null ? cx : p;
                if (!jt)
                {
                    ars  = typeof(System.Linq.Enumerable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                        .Single().MakeGenericMethod(new Type[] { typeof(UserAssociation) });
                }
                else
                {
                    ars = typeof(System.Linq.Queryable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                        .Single().MakeGenericMethod(new Type[] { typeof(UserAssociation) });
                }

                anyCall = Expression.Call(null, gm, new Expression[] { mex, lmd });

                strexpr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserAssociation_FromUserID"), cex) : "";
                return anyCall;
            }
            else if (_UserAssociation_ToUserID != null)
            {
                // The ToUserID association branch. If p is set, it is rebound to
                // p.UserAssociation_ToUserIDEnum before being used as the source.
                if (p != null) p = Expression.PropertyOrField(p, "UserAssociation_ToUserIDEnum");
                cx = Expression.PropertyOrField(d, "UserAssociation_ToUserIDEnum");
                jt = cx.Type.GetInterfaces().Where(t => (t.Name == "IQueryable")).Any();

                q2 = Expression.Parameter(typeof(UserAssociation), "x");
                qe = _UserAssociation_ToUserID.Output(q2, null, translatestr, out cex);

                lmd = Expression.Lambda<Func<UserAssociation, bool>>(qe, new ParameterExpression[] { q2 });

                mex = p == null ? cx : p;
                if (!jt)
                {
                    ars  = typeof(System.Linq.Enumerable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                        .Single().MakeGenericMethod(new Type[] { typeof(UserAssociation) });
                }
                else
                {
                    ars = typeof(System.Linq.Queryable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                        .Single().MakeGenericMethod(new Type[] { typeof(UserAssociation) });
                }

                anyCall = Expression.Call(null, gm, new Expression[] { mex, lmd });

                strexpr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserAssociation_ToUserID"), cex) : "";
                return anyCall;
            }
            else if (_UserAssocInvitation_FromUserID != null)
            {
                // The invitation pair reads UserAssocInvitation_FromUserIDEnum here and
                // UserAssocInvitation_ToUserIDEnum next, both over UserAssocInvitation rows.
                if (p != null) p = Expression.PropertyOrField(p, "UserAssocInvitation_FromUserIDEnum");
                cx = Expression.PropertyOrField(d, "UserAssocInvitation_FromUserIDEnum");
                jt = cx.Type.GetInterfaces().Where(t => (t.Name == "IQueryable")).Any();

                q2 = Expression.Parameter(typeof(UserAssocInvitation), "x");
                qe = _UserAssocInvitation_FromUserID.Output(q2, null, translatestr, out cex);

                lmd = Expression.Lambda<Func<UserAssocInvitation, bool>>(qe, new ParameterExpression[] { q2 });

                mex = p == null ? cx : p;
                if (!jt)
                {
                    ars  = typeof(System.Linq.Enumerable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                        .Single().MakeGenericMethod(new Type[] { typeof(UserAssocInvitation) });
                }
                else
                {
                    ars = typeof(System.Linq.Queryable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                        .Single().MakeGenericMethod(new Type[] { typeof(UserAssocInvitation) });
                }

                anyCall = Expression.Call(null, gm, new Expression[] { mex, lmd });

                strexpr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserAssocInvitation_FromUserID"), cex) : "";
                return anyCall;
            }
            else if (_UserAssocInvitation_ToUserID != null)
            {
                // Reached only when both association slots and the From invitation slot are null.
                if (p != null) p = Expression.PropertyOrField(p, "UserAssocInvitation_ToUserIDEnum");
                cx = Expression.PropertyOrField(d, "UserAssocInvitation_ToUserIDEnum");
                jt = cx.Type.GetInterfaces().Where(t => (t.Name == "IQueryable")).Any();

                q2 = Expression.Parameter(typeof(UserAssocInvitation), "x");
                qe = _UserAssocInvitation_ToUserID.Output(q2, null, translatestr, out cex);

                lmd = Expression.Lambda<Func<UserAssocInvitation, bool>>(qe, new ParameterExpression[] { q2 });

                mex = p == null ? cx : p;
                if (!jt)
                {
                    ars  = typeof(System.Linq.Enumerable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                        .Single().MakeGenericMethod(new Type[] { typeof(UserAssocInvitation) });
                }
                else
                {
                    ars = typeof(System.Linq.Queryable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                        .Single().MakeGenericMethod(new Type[] { typeof(UserAssocInvitation) });
                }

                anyCall = Expression.Call(null, gm, new Expression[] { mex, lmd });

                strexpr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserAssocInvitation_ToUserID"), cex) : "";
                return anyCall;
            }
            else if (_UserDetail != null)
            {
                // The UserDetail branch reads UserDetailEnum. This is the branch traced in the
                // example above the method.
                if (p != null) p = Expression.PropertyOrField(p, "UserDetailEnum");
                cx = Expression.PropertyOrField(d, "UserDetailEnum");
                jt = cx.Type.GetInterfaces().Where(t => (t.Name == "IQueryable")).Any();

                q2 = Expression.Parameter(typeof(UserDetail), "x");
                qe = _UserDetail.Output(q2, null, translatestr, out cex);

                lmd = Expression.Lambda<Func<UserDetail, bool>>(qe, new ParameterExpression[] { q2 });

                mex = p == null ? cx : p;
                if (!jt)
                {
                    ars  = typeof(System.Linq.Enumerable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                        .Single().MakeGenericMethod(new Type[] { typeof(UserDetail) });
                }
                else
                {
                    ars = typeof(System.Linq.Queryable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                        .Single().MakeGenericMethod(new Type[] { typeof(UserDetail) });
                }

                anyCall = Expression.Call(null, gm, new Expression[] { mex, lmd });

                strexpr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserDetail"), cex) : "";
                return anyCall;
            }
            else if (_UserGroupMember != null)
            {
                // The UserGroupMember branch reads UserGroupMemberEnum, with UserGroupMember as
                // the element type.
                if (p != null) p = Expression.PropertyOrField(p, "UserGroupMemberEnum");
                cx = Expression.PropertyOrField(d, "UserGroupMemberEnum");
                jt = cx.Type.GetInterfaces().Where(t => (t.Name == "IQueryable")).Any();

                q2 = Expression.Parameter(typeof(UserGroupMember), "x");
                qe = _UserGroupMember.Output(q2, null, translatestr, out cex);

                lmd = Expression.Lambda<Func<UserGroupMember, bool>>(qe, new ParameterExpression[] { q2 });

                mex = p == null ? cx : p;
                if (!jt)
                {
                    ars  = typeof(System.Linq.Enumerable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                        .Single().MakeGenericMethod(new Type[] { typeof(UserGroupMember) });
                }
                else
                {
                    ars = typeof(System.Linq.Queryable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                        .Single().MakeGenericMethod(new Type[] { typeof(UserGroupMember) });
                }

                anyCall = Expression.Call(null, gm, new Expression[] { mex, lmd });

                strexpr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserGroupMember"), cex) : "";
                return anyCall;
            }
            else if (_UserProfile != null)
            {
                // The UserProfile branch reads UserProfileEnum, with UserProfile as the element
                // type.
                if (p != null) p = Expression.PropertyOrField(p, "UserProfileEnum");
                cx = Expression.PropertyOrField(d, "UserProfileEnum");
                jt = cx.Type.GetInterfaces().Where(t => (t.Name == "IQueryable")).Any();

                q2 = Expression.Parameter(typeof(UserProfile), "x");
                qe = _UserProfile.Output(q2, null, translatestr, out cex);

                lmd = Expression.Lambda<Func<UserProfile, bool>>(qe, new ParameterExpression[] { q2 });

                mex = p == null ? cx : p;
                if (!jt)
                {
                    ars  = typeof(System.Linq.Enumerable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                        .Single().MakeGenericMethod(new Type[] { typeof(UserProfile) });
                }
                else
                {
                    ars = typeof(System.Linq.Queryable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                        .Single().MakeGenericMethod(new Type[] { typeof(UserProfile) });
                }

                anyCall = Expression.Call(null, gm, new Expression[] { mex, lmd });

                strexpr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserProfile"), cex) : "";
                return anyCall;
            }
            else if (_UsersInRole_UserID != null)
            {
                // The UsersInRole pair reads UsersInRole_UserIDEnum here and
                // UsersInRole_AdminIDEnum next, both over UsersInRole rows.
                if (p != null) p = Expression.PropertyOrField(p, "UsersInRole_UserIDEnum");
                cx = Expression.PropertyOrField(d, "UsersInRole_UserIDEnum");
                jt = cx.Type.GetInterfaces().Where(t => (t.Name == "IQueryable")).Any();

                q2 = Expression.Parameter(typeof(UsersInRole), "x");
                qe = _UsersInRole_UserID.Output(q2, null, translatestr, out cex);

                lmd = Expression.Lambda<Func<UsersInRole, bool>>(qe, new ParameterExpression[] { q2 });

                mex = p == null ? cx : p;
                if (!jt)
                {
                    ars  = typeof(System.Linq.Enumerable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                        .Single().MakeGenericMethod(new Type[] { typeof(UsersInRole) });
                }
                else
                {
                    ars = typeof(System.Linq.Queryable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                        .Single().MakeGenericMethod(new Type[] { typeof(UsersInRole) });
                }

                anyCall = Expression.Call(null, gm, new Expression[] { mex, lmd });

                strexpr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UsersInRole_UserID"), cex) : "";
                return anyCall;
            }
            else if (_UsersInRole_AdminID != null)
            {
                // The AdminID role branch. Its text form uses the key "UsersInRole_AdminID", so it
                // reads differently from the UserID role branch.
                if (p != null) p = Expression.PropertyOrField(p, "UsersInRole_AdminIDEnum");
                cx = Expression.PropertyOrField(d, "UsersInRole_AdminIDEnum");
                jt = cx.Type.GetInterfaces().Where(t => (t.Name == "IQueryable")).Any();

                q2 = Expression.Parameter(typeof(UsersInRole), "x");
                qe = _UsersInRole_AdminID.Output(q2, null, translatestr, out cex);

                lmd = Expression.Lambda<Func<UsersInRole, bool>>(qe, new ParameterExpression[] { q2 });

                mex = p == null ? cx : p;
                if (!jt)
                {
                    ars  = typeof(System.Linq.Enumerable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                        .Single().MakeGenericMethod(new Type[] { typeof(UsersInRole) });
                }
                else
                {
                    ars = typeof(System.Linq.Queryable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                        .Single().MakeGenericMethod(new Type[] { typeof(UsersInRole) });
                }

                anyCall = Expression.Call(null, gm, new Expression[] { mex, lmd });

                strexpr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UsersInRole_AdminID"), cex) : "";
                return anyCall;
            }
            else if (_UsersRoleHistory_UserID != null)
            {
                // The UsersRoleHistory pair reads UsersRoleHistory_UserIDEnum here and
                // UsersRoleHistory_OperatorIDEnum in the last branch.
                if (p != null) p = Expression.PropertyOrField(p, "UsersRoleHistory_UserIDEnum");
                cx = Expression.PropertyOrField(d, "UsersRoleHistory_UserIDEnum");
                jt = cx.Type.GetInterfaces().Where(t => (t.Name == "IQueryable")).Any();

                q2 = Expression.Parameter(typeof(UsersRoleHistory), "x");
                qe = _UsersRoleHistory_UserID.Output(q2, null, translatestr, out cex);

                lmd = Expression.Lambda<Func<UsersRoleHistory, bool>>(qe, new ParameterExpression[] { q2 });

                mex = p == null ? cx : p;
                if (!jt)
                {
                    ars  = typeof(System.Linq.Enumerable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                        .Single().MakeGenericMethod(new Type[] { typeof(UsersRoleHistory) });
                }
                else
                {
                    ars = typeof(System.Linq.Queryable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                        .Single().MakeGenericMethod(new Type[] { typeof(UsersRoleHistory) });
                }

                anyCall = Expression.Call(null, gm, new Expression[] { mex, lmd });

                strexpr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UsersRoleHistory_UserID"), cex) : "";
                return anyCall;
            }
            else if (_UsersRoleHistory_OperatorID != null)
            {
                // The last relation branch. If this slot is null too, the method falls through to
                // base.ChainTrans with the original d and an unmodified p.
                if (p != null) p = Expression.PropertyOrField(p, "UsersRoleHistory_OperatorIDEnum");
                cx = Expression.PropertyOrField(d, "UsersRoleHistory_OperatorIDEnum");
                jt = cx.Type.GetInterfaces().Where(t => (t.Name == "IQueryable")).Any();

                q2 = Expression.Parameter(typeof(UsersRoleHistory), "x");
                qe = _UsersRoleHistory_OperatorID.Output(q2, null, translatestr, out cex);

                lmd = Expression.Lambda<Func<UsersRoleHistory, bool>>(qe, new ParameterExpression[] { q2 });

                mex = p == null ? cx : p;
                if (!jt)
                {
                    ars  = typeof(System.Linq.Enumerable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                        .Single().MakeGenericMethod(new Type[] { typeof(UsersRoleHistory) });
                }
                else
                {
                    ars = typeof(System.Linq.Queryable).GetMethods();
                    gm = ars
                        .Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                                m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType &&
                                m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) &&
                                m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                        .Single().MakeGenericMethod(new Type[] { typeof(UsersRoleHistory) });
                }

                anyCall = Expression.Call(null, gm, new Expression[] { mex, lmd });

                strexpr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UsersRoleHistory_OperatorID"), cex) : "";
                return anyCall;
            }
            else

            return base.ChainTrans(d, p, translatestr, out strexpr);
        }

        /// <summary>
        /// Adds the SQL join for the first non-null nested filter and lets that filter write its
        /// conditions under the join. It finds or creates a SetRefInfo node for the relation, among
        /// the tree's roots or under the current node, and makes that node current while the nested
        /// ToSql runs. Example: with only _UserDetail set and CurrentRef null, the first call adds
        /// root "_UserDetail_" joining UserDetails.UserID to Users.ID, and a second call reuses it.
        /// With no slot set, the base implementation handles the call.
        /// </summary>
        public override void SqlChainTrans(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr)
        {
            // Shared by all branches, exactly one of which runs; cex holds the nested filter's
            // text for expr.
            UserRepoBase repo;
            User ent;
            SetRefInfo sri;
            SetRefInfo sriCurr;
            string cex;

            // The slots are tested in the same order as ChainTrans, so both translators pick the
            // same relation for a given node.
            if (_Announcement != null)
            {
                // Set before any join is added in every relation branch, and left set after this
                // method returns.
                joins.UniqueRequired = true;

                // The repository comes from the current DB context cast to MembershipPlusRepoBase.
                // If the context is of another type, the cast yields null and the CreateUserRepo
                // call throws NullReferenceException.
                repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserRepo();
                // entity may be null or not a User. The as-cast then yields null, and the
                // collection reset below is skipped.
                ent = entity as User;
                if (ent != null)
                {
                    // Clears the Announcements collection on the passed User before the join for
                    // that relation is built.
                    ent.Announcements = null;
                }
                // With no current node, the join becomes a root of the tree. Otherwise it becomes
                // a child of the current node, which is how nested member filters yield nested
                // joins.
                if (joins.CurrentRef == null)
                {
                    // Looking the node up by MemberRef lets repeated conditions on one relation at
                    // one level share a single join node. SingleOrDefault throws if two roots
                    // carry the same MemberRef.
                    sri = joins.RefRoots.Where(d => d.MemberRef == "_Announcement_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        // mapSchema turns the logical schema name dbo into the one the repository
                        // specs use. Both sides of the join go through it.
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "Announcements";
                        // Announcements are joined on CreatedUserID against Users.ID. Each side of
                        // this join has exactly one key column.
                        sri.JointKeys_ = new string[] { "CreatedUserID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_Announcement_";
                        joins.RefRoots.Add(sri);
                    }
                }
                else
                {
                    // Nested case: the lookup and creation happen among the current node's
                    // ChildRefs, so the same relation under two different parents yields two
                    // separate nodes.
                    sri = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_Announcement_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "Announcements";
                        sri.JointKeys_ = new string[] { "CreatedUserID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_Announcement_";
                        joins.CurrentRef.ChildRefs.Add(sri);
                        // ParentRef is set only on newly created child nodes; a reused child
                        // already has one. Root nodes never receive a ParentRef in this code.
                        sri.ParentRef = joins.CurrentRef;
                    }
                }
                // sriCurr saves the caller's current node so it can be put back after the nested
                // translation.
                sriCurr = joins.CurrentRef;
                joins.CurrentRef = sri;
                // SetRef is assigned on every pass, whether the node was found or new, so a reused
                // node gets the repository object created in this call.
                sri.SetRef = repo;
                // CurrentPath becomes this node's reference path plus a period while the nested
                // filter runs. Only CurrentRef is put back afterwards; CurrentPath and
                // PathAppended keep the values set here.
                sqlexpr.CurrentPath = sri.GetRefPath() + ".";
                sqlexpr.PathAppended = true;

                // The nested filter writes its SQL with this node current and receives null as its
                // entity, so the collection reset above applies only to the outer User.
                _Announcement.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out cex);

                // expr carries the translated "Announcement" resource and the nested text when
                // translatestr is true, and is empty otherwise.
                expr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("Announcement"), cex) : "";

                // Restoring CurrentRef lets sibling conditions at this level attach to the same
                // parent. If ToSql throws, this line is not reached and CurrentRef stays on the
                // child node.
                joins.CurrentRef = sriCurr;
            }
            else if (_Communication != null)
            {
                joins.UniqueRequired = true;

                repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserRepo();
                ent = entity as User;
                if (ent != null)
                {
                    // Clears the User's Communications collection when an entity of that type is
                    // passed.
                    ent.Communications = null;
                }
                if (joins.CurrentRef == null)
                {
                    sri = joins.RefRoots.Where(d => d.MemberRef == "_Communication_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "Communications";
                        // Communications are joined on UserID against Users.ID, under MemberRef
                        // "_Communication_".
                        sri.JointKeys_ = new string[] { "UserID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_Communication_";
                        joins.RefRoots.Add(sri);
                    }
                }
                else
                {
                    sri = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_Communication_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "Communications";
                        sri.JointKeys_ = new string[] { "UserID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_Communication_";
                        joins.CurrentRef.ChildRefs.Add(sri);
                        // A new child node records the current node as its parent, so GetRefPath
                        // can trace the path from the node to its root.
                        sri.ParentRef = joins.CurrentRef;
                    }
                }
                sriCurr = joins.CurrentRef;
                joins.CurrentRef = sri;
                sri.SetRef = repo;
                sqlexpr.CurrentPath = sri.GetRefPath() + ".";
                sqlexpr.PathAppended = true;

                // The Communication nested filter runs with the "_Communication_" node as
                // CurrentRef, so any joins it adds hang beneath that node.
                _Communication.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out cex);

                expr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("Communication"), cex) : "";

                joins.CurrentRef = sriCurr;
            }
            else if (_EventCalendar_UserID != null)
            {
                joins.UniqueRequired = true;

                repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserRepo();
                ent = entity as User;
                if (ent != null)
                {
                    // Clears EventCalendar_UserIDs; the other calendar branch clears
                    // EventCalendar_CreatedUserIDs instead.
                    ent.EventCalendar_UserIDs = null;
                }
                if (joins.CurrentRef == null)
                {
                    sri = joins.RefRoots.Where(d => d.MemberRef == "_EventCalendar_UserID_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        // Both calendar joins target the same set name, EventCalendar (singular,
                        // unlike most sets here). They differ only in key and MemberRef.
                        sri.JointSetName_ = "EventCalendar";
                        // This calendar join pairs EventCalendar.UserID with Users.ID.
                        sri.JointKeys_ = new string[] { "UserID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_EventCalendar_UserID_";
                        joins.RefRoots.Add(sri);
                    }
                }
                else
                {
                    sri = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_EventCalendar_UserID_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "EventCalendar";
                        sri.JointKeys_ = new string[] { "UserID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_EventCalendar_UserID_";
                        joins.CurrentRef.ChildRefs.Add(sri);
                        sri.ParentRef = joins.CurrentRef;
                    }
                }
                sriCurr = joins.CurrentRef;
                joins.CurrentRef = sri;
                sri.SetRef = repo;
                sqlexpr.CurrentPath = sri.GetRefPath() + ".";
                sqlexpr.PathAppended = true;

                _EventCalendar_UserID.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out cex);

                expr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("EventCalendar_UserID"), cex) : "";

                joins.CurrentRef = sriCurr;
            }
            else if (_EventCalendar_CreatedUserID != null)
            {
                joins.UniqueRequired = true;

                repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserRepo();
                ent = entity as User;
                if (ent != null)
                {
                    ent.EventCalendar_CreatedUserIDs = null;
                }
                if (joins.CurrentRef == null)
                {
                    sri = joins.RefRoots.Where(d => d.MemberRef == "_EventCalendar_CreatedUserID_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "EventCalendar";
                        // This calendar join pairs EventCalendar.CreatedUserID with Users.ID. Its
                        // separate MemberRef, "_EventCalendar_CreatedUserID_", keeps it from
                        // reusing the UserID node.
                        sri.JointKeys_ = new string[] { "CreatedUserID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_EventCalendar_CreatedUserID_";
                        joins.RefRoots.Add(sri);
                    }
                }
                else
                {
                    sri = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_EventCalendar_CreatedUserID_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "EventCalendar";
                        sri.JointKeys_ = new string[] { "CreatedUserID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_EventCalendar_CreatedUserID_";
                        joins.CurrentRef.ChildRefs.Add(sri);
                        sri.ParentRef = joins.CurrentRef;
                    }
                }
                sriCurr = joins.CurrentRef;
                joins.CurrentRef = sri;
                sri.SetRef = repo;
                sqlexpr.CurrentPath = sri.GetRefPath() + ".";
                sqlexpr.PathAppended = true;

                _EventCalendar_CreatedUserID.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out cex);

                expr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("EventCalendar_CreatedUserID"), cex) : "";

                // CurrentRef is restored to the node saved in sriCurr, which is null when this
                // branch added a root.
                joins.CurrentRef = sriCurr;
            }
            else if (_MemberNotification != null)
            {
                joins.UniqueRequired = true;

                repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserRepo();
                ent = entity as User;
                if (ent != null)
                {
                    // Clears the User's MemberNotifications collection before the join is built.
                    ent.MemberNotifications = null;
                }
                if (joins.CurrentRef == null)
                {
                    sri = joins.RefRoots.Where(d => d.MemberRef == "_MemberNotification_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "MemberNotifications";
                        // MemberNotifications are joined on UserID against Users.ID.
                        sri.JointKeys_ = new string[] { "UserID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_MemberNotification_";
                        joins.RefRoots.Add(sri);
                    }
                }
                else
                {
                    sri = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_MemberNotification_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "MemberNotifications";
                        sri.JointKeys_ = new string[] { "UserID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_MemberNotification_";
                        joins.CurrentRef.ChildRefs.Add(sri);
                        sri.ParentRef = joins.CurrentRef;
                    }
                }
                sriCurr = joins.CurrentRef;
                joins.CurrentRef = sri;
                sri.SetRef = repo;
                sqlexpr.CurrentPath = sri.GetRefPath() + ".";
                sqlexpr.PathAppended = true;

                _MemberNotification.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out cex);

                expr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("MemberNotification"), cex) : "";

                joins.CurrentRef = sriCurr;
            }
            else if (_NotificationTaskSchedule != null)
            {
                joins.UniqueRequired = true;

                repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserRepo();
                ent = entity as User;
                if (ent != null)
                {
                    ent.NotificationTaskSchedules = null;
                }
                if (joins.CurrentRef == null)
                {
                    sri = joins.RefRoots.Where(d => d.MemberRef == "_NotificationTaskSchedule_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "NotificationTaskSchedules";
                        // NotificationTaskSchedules are joined on AssignerID against Users.ID.
                        // This is the only relation here keyed on an assigner column.
                        sri.JointKeys_ = new string[] { "AssignerID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_NotificationTaskSchedule_";
                        joins.RefRoots.Add(sri);
                    }
                }
                else
                {
                    sri = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_NotificationTaskSchedule_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "NotificationTaskSchedules";
                        sri.JointKeys_ = new string[] { "AssignerID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_NotificationTaskSchedule_";
                        joins.CurrentRef.ChildRefs.Add(sri);
                        sri.ParentRef = joins.CurrentRef;
                    }
                }
                sriCurr = joins.CurrentRef;
                joins.CurrentRef = sri;
                sri.SetRef = repo;
                sqlexpr.CurrentPath = sri.GetRefPath() + ".";
                sqlexpr.PathAppended = true;

                // The schedule filter's SQL is produced under the "_NotificationTaskSchedule_"
                // node, and its text is folded into expr on the next line.
                _NotificationTaskSchedule.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out cex);

                expr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("NotificationTaskSchedule"), cex) : "";

                joins.CurrentRef = sriCurr;
            }
            else if (_ShortMessageAudience != null)
            {
                joins.UniqueRequired = true;

                repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserRepo();
                ent = entity as User;
                if (ent != null)
                {
                    // Clears the User's ShortMessageAudiences collection before the join is built.
                    ent.ShortMessageAudiences = null;
                }
                if (joins.CurrentRef == null)
                {
                    sri = joins.RefRoots.Where(d => d.MemberRef == "_ShortMessageAudience_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "ShortMessageAudiences";
                        // ShortMessageAudiences are joined on UserID against Users.ID.
                        sri.JointKeys_ = new string[] { "UserID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_ShortMessageAudience_";
                        joins.RefRoots.Add(sri);
                    }
                }
                else
                {
                    sri = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_ShortMessageAudience_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "ShortMessageAudiences";
                        sri.JointKeys_ = new string[] { "UserID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_ShortMessageAudience_";
                        joins.CurrentRef.ChildRefs.Add(sri);
                        sri.ParentRef = joins.CurrentRef;
                    }
                }
                sriCurr = joins.CurrentRef;
                joins.CurrentRef = sri;
                sri.SetRef = repo;
                sqlexpr.CurrentPath = sri.GetRefPath() + ".";
                sqlexpr.PathAppended = true;

                _ShortMessageAudience.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out cex);

                expr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("ShortMessageAudience"), cex) : "";

                joins.CurrentRef = sriCurr;
            }
            else if (_ShortMessage_FromID != null)
            {
                joins.UniqueRequired = true;

                repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserRepo();
                ent = entity as User;
                if (ent != null)
                {
                    // Clears ShortMessage_FromIDs; the ToID branch clears ShortMessage_ToIDs.
                    ent.ShortMessage_FromIDs = null;
                }
                if (joins.CurrentRef == null)
                {
                    sri = joins.RefRoots.Where(d => d.MemberRef == "_ShortMessage_FromID_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "ShortMessages";
                        // Sent messages: ShortMessages.FromID is paired with Users.ID under
                        // MemberRef "_ShortMessage_FromID_".
                        sri.JointKeys_ = new string[] { "FromID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_ShortMessage_FromID_";
                        joins.RefRoots.Add(sri);
                    }
                }
                else
                {
                    sri = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_ShortMessage_FromID_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "ShortMessages";
                        sri.JointKeys_ = new string[] { "FromID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_ShortMessage_FromID_";
                        joins.CurrentRef.ChildRefs.Add(sri);
                        sri.ParentRef = joins.CurrentRef;
                    }
                }
                sriCurr = joins.CurrentRef;
                joins.CurrentRef = sri;
                sri.SetRef = repo;
                sqlexpr.CurrentPath = sri.GetRefPath() + ".";
                sqlexpr.PathAppended = true;

                _ShortMessage_FromID.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out cex);

                expr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("ShortMessage_FromID"), cex) : "";

                joins.CurrentRef = sriCurr;
            }
            else if (_ShortMessage_ToID != null)
            {
                joins.UniqueRequired = true;

                repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserRepo();
                ent = entity as User;
                if (ent != null)
                {
                    ent.ShortMessage_ToIDs = null;
                }
                if (joins.CurrentRef == null)
                {
                    sri = joins.RefRoots.Where(d => d.MemberRef == "_ShortMessage_ToID_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "ShortMessages";
                        // Received messages: ShortMessages.ToID is paired with Users.ID. The
                        // distinct MemberRef keeps it apart from the FromID join on the same set.
                        sri.JointKeys_ = new string[] { "ToID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_ShortMessage_ToID_";
                        joins.RefRoots.Add(sri);
                    }
                }
                else
                {
                    sri = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_ShortMessage_ToID_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "ShortMessages";
                        sri.JointKeys_ = new string[] { "ToID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_ShortMessage_ToID_";
                        joins.CurrentRef.ChildRefs.Add(sri);
                        sri.ParentRef = joins.CurrentRef;
                    }
                }
                sriCurr = joins.CurrentRef;
                joins.CurrentRef = sri;
                sri.SetRef = repo;
                sqlexpr.CurrentPath = sri.GetRefPath() + ".";
                sqlexpr.PathAppended = true;

                _ShortMessage_ToID.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out cex);

                expr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("ShortMessage_ToID"), cex) : "";

                joins.CurrentRef = sriCurr;
            }
            else if (_UserAppMember != null)
            {
                joins.UniqueRequired = true;

                repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserRepo();
                ent = entity as User;
                if (ent != null)
                {
                    // Clears the User's UserAppMembers collection before the join is built.
                    ent.UserAppMembers = null;
                }
                if (joins.CurrentRef == null)
                {
                    sri = joins.RefRoots.Where(d => d.MemberRef == "_UserAppMember_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "UserAppMembers";
                        // UserAppMembers are joined on UserID against Users.ID.
                        sri.JointKeys_ = new string[] { "UserID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_UserAppMember_";
                        joins.RefRoots.Add(sri);
                    }
                }
                else
                {
                    sri = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UserAppMember_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "UserAppMembers";
                        sri.JointKeys_ = new string[] { "UserID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_UserAppMember_";
                        joins.CurrentRef.ChildRefs.Add(sri);
                        sri.ParentRef = joins.CurrentRef;
                    }
                }
                sriCurr = joins.CurrentRef;
                joins.CurrentRef = sri;
                sri.SetRef = repo;
                sqlexpr.CurrentPath = sri.GetRefPath() + ".";
                sqlexpr.PathAppended = true;

                _UserAppMember.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out cex);

                expr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserAppMember"), cex) : "";

                joins.CurrentRef = sriCurr;
            }
            else if (_UserAssociation_FromUserID != null)
            {
                joins.UniqueRequired = true;

                repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserRepo();
                ent = entity as User;
                if (ent != null)
                {
                    // Clears UserAssociation_FromUserIDs; the next branch clears the ToUserID
                    // collection.
                    ent.UserAssociation_FromUserIDs = null;
                }
                if (joins.CurrentRef == null)
                {
                    sri = joins.RefRoots.Where(d => d.MemberRef == "_UserAssociation_FromUserID_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "UserAssociations";
                        // UserAssociations are joined on FromUserID here and on ToUserID in the
                        // next branch, each under its own MemberRef.
                        sri.JointKeys_ = new string[] { "FromUserID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_UserAssociation_FromUserID_";
                        joins.RefRoots.Add(sri);
                    }
                }
                else
                {
                    sri = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UserAssociation_FromUserID_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "UserAssociations";
                        sri.JointKeys_ = new string[] { "FromUserID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_UserAssociation_FromUserID_";
                        joins.CurrentRef.ChildRefs.Add(sri);
                        sri.ParentRef = joins.CurrentRef;
                    }
                }
                sriCurr = joins.CurrentRef;
                joins.CurrentRef = sri;
                sri.SetRef = repo;
                sqlexpr.CurrentPath = sri.GetRefPath() + ".";
                sqlexpr.PathAppended = true;

                _UserAssociation_FromUserID.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out cex);

                expr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserAssociation_FromUserID"), cex) : "";

                joins.CurrentRef = sriCurr;
            }
            else if (_UserAssociation_ToUserID != null)
            {
                joins.UniqueRequired = true;

                repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserRepo();
                ent = entity as User;
                if (ent != null)
                {
                    ent.UserAssociation_ToUserIDs = null;
                }
                if (joins.CurrentRef == null)
                {
                    sri = joins.RefRoots.Where(d => d.MemberRef == "_UserAssociation_ToUserID_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "UserAssociations";
                        // The ToUserID association join. A filter that set both association leads
                        // gets only the FromUserID join from this method, because that branch
                        // comes first.
                        sri.JointKeys_ = new string[] { "ToUserID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_UserAssociation_ToUserID_";
                        joins.RefRoots.Add(sri);
                    }
                }
                else
                {
                    sri = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UserAssociation_ToUserID_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "UserAssociations";
                        sri.JointKeys_ = new string[] { "ToUserID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_UserAssociation_ToUserID_";
                        joins.CurrentRef.ChildRefs.Add(sri);
                        sri.ParentRef = joins.CurrentRef;
                    }
                }
                sriCurr = joins.CurrentRef;
                joins.CurrentRef = sri;
                sri.SetRef = repo;
                sqlexpr.CurrentPath = sri.GetRefPath() + ".";
                sqlexpr.PathAppended = true;

                _UserAssociation_ToUserID.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out cex);

                expr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserAssociation_ToUserID"), cex) : "";

                joins.CurrentRef = sriCurr;
            }
            else if (_UserAssocInvitation_FromUserID != null)
            {
                joins.UniqueRequired = true;

                repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserRepo();
                ent = entity as User;
                if (ent != null)
                {
                    // Clears UserAssocInvitation_FromUserIDs; the next branch clears the ToUserID
                    // collection.
                    ent.UserAssocInvitation_FromUserIDs = null;
                }
                if (joins.CurrentRef == null)
                {
                    sri = joins.RefRoots.Where(d => d.MemberRef == "_UserAssocInvitation_FromUserID_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "UserAssocInvitations";
                        // UserAssocInvitations are joined on FromUserID here and on ToUserID next.
                        sri.JointKeys_ = new string[] { "FromUserID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_UserAssocInvitation_FromUserID_";
                        joins.RefRoots.Add(sri);
                    }
                }
                else
                {
                    sri = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UserAssocInvitation_FromUserID_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "UserAssocInvitations";
                        sri.JointKeys_ = new string[] { "FromUserID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_UserAssocInvitation_FromUserID_";
                        joins.CurrentRef.ChildRefs.Add(sri);
                        sri.ParentRef = joins.CurrentRef;
                    }
                }
                sriCurr = joins.CurrentRef;
                joins.CurrentRef = sri;
                sri.SetRef = repo;
                sqlexpr.CurrentPath = sri.GetRefPath() + ".";
                sqlexpr.PathAppended = true;

                _UserAssocInvitation_FromUserID.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out cex);

                expr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserAssocInvitation_FromUserID"), cex) : "";

                joins.CurrentRef = sriCurr;
            }
            else if (_UserAssocInvitation_ToUserID != null)
            {
                joins.UniqueRequired = true;

                repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserRepo();
                ent = entity as User;
                if (ent != null)
                {
                    ent.UserAssocInvitation_ToUserIDs = null;
                }
                if (joins.CurrentRef == null)
                {
                    sri = joins.RefRoots.Where(d => d.MemberRef == "_UserAssocInvitation_ToUserID_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "UserAssocInvitations";
                        // The ToUserID invitation join, with MemberRef
                        // "_UserAssocInvitation_ToUserID_".
                        sri.JointKeys_ = new string[] { "ToUserID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_UserAssocInvitation_ToUserID_";
                        joins.RefRoots.Add(sri);
                    }
                }
                else
                {
                    sri = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UserAssocInvitation_ToUserID_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "UserAssocInvitations";
                        sri.JointKeys_ = new string[] { "ToUserID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_UserAssocInvitation_ToUserID_";
                        joins.CurrentRef.ChildRefs.Add(sri);
                        sri.ParentRef = joins.CurrentRef;
                    }
                }
                sriCurr = joins.CurrentRef;
                joins.CurrentRef = sri;
                sri.SetRef = repo;
                sqlexpr.CurrentPath = sri.GetRefPath() + ".";
                sqlexpr.PathAppended = true;

                _UserAssocInvitation_ToUserID.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out cex);

                expr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserAssocInvitation_ToUserID"), cex) : "";

                joins.CurrentRef = sriCurr;
            }
            else if (_UserDetail != null)
            {
                joins.UniqueRequired = true;

                repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserRepo();
                ent = entity as User;
                if (ent != null)
                {
                    // Clears the User's UserDetails collection. This is the branch traced in the
                    // example above the method.
                    ent.UserDetails = null;
                }
                if (joins.CurrentRef == null)
                {
                    sri = joins.RefRoots.Where(d => d.MemberRef == "_UserDetail_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "UserDetails";
                        // UserDetails are joined on UserID against Users.ID. On the first call
                        // with no current node, this block creates root "_UserDetail_"; later
                        // calls find it through the lookup above.
                        sri.JointKeys_ = new string[] { "UserID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_UserDetail_";
                        joins.RefRoots.Add(sri);
                    }
                }
                else
                {
                    sri = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UserDetail_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "UserDetails";
                        sri.JointKeys_ = new string[] { "UserID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_UserDetail_";
                        joins.CurrentRef.ChildRefs.Add(sri);
                        sri.ParentRef = joins.CurrentRef;
                    }
                }
                sriCurr = joins.CurrentRef;
                joins.CurrentRef = sri;
                sri.SetRef = repo;
                sqlexpr.CurrentPath = sri.GetRefPath() + ".";
                sqlexpr.PathAppended = true;

                _UserDetail.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out cex);

                expr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserDetail"), cex) : "";

                joins.CurrentRef = sriCurr;
            }
            else if (_UserGroupMember != null)
            {
                joins.UniqueRequired = true;

                repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserRepo();
                ent = entity as User;
                if (ent != null)
                {
                    // Clears the User's UserGroupMembers collection before the join is built.
                    ent.UserGroupMembers = null;
                }
                if (joins.CurrentRef == null)
                {
                    sri = joins.RefRoots.Where(d => d.MemberRef == "_UserGroupMember_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "UserGroupMembers";
                        // UserGroupMembers are joined on UserID against Users.ID.
                        sri.JointKeys_ = new string[] { "UserID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_UserGroupMember_";
                        joins.RefRoots.Add(sri);
                    }
                }
                else
                {
                    sri = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UserGroupMember_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "UserGroupMembers";
                        sri.JointKeys_ = new string[] { "UserID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_UserGroupMember_";
                        joins.CurrentRef.ChildRefs.Add(sri);
                        sri.ParentRef = joins.CurrentRef;
                    }
                }
                sriCurr = joins.CurrentRef;
                joins.CurrentRef = sri;
                sri.SetRef = repo;
                sqlexpr.CurrentPath = sri.GetRefPath() + ".";
                sqlexpr.PathAppended = true;

                _UserGroupMember.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out cex);

                expr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserGroupMember"), cex) : "";

                joins.CurrentRef = sriCurr;
            }
            else if (_UserProfile != null)
            {
                joins.UniqueRequired = true;

                repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserRepo();
                ent = entity as User;
                if (ent != null)
                {
                    // Clears the User's UserProfiles collection before the join is built.
                    ent.UserProfiles = null;
                }
                if (joins.CurrentRef == null)
                {
                    sri = joins.RefRoots.Where(d => d.MemberRef == "_UserProfile_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "UserProfiles";
                        // UserProfiles are joined on UserID against Users.ID.
                        sri.JointKeys_ = new string[] { "UserID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_UserProfile_";
                        joins.RefRoots.Add(sri);
                    }
                }
                else
                {
                    sri = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UserProfile_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "UserProfiles";
                        sri.JointKeys_ = new string[] { "UserID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_UserProfile_";
                        joins.CurrentRef.ChildRefs.Add(sri);
                        sri.ParentRef = joins.CurrentRef;
                    }
                }
                sriCurr = joins.CurrentRef;
                joins.CurrentRef = sri;
                sri.SetRef = repo;
                sqlexpr.CurrentPath = sri.GetRefPath() + ".";
                sqlexpr.PathAppended = true;

                _UserProfile.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out cex);

                expr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserProfile"), cex) : "";

                joins.CurrentRef = sriCurr;
            }
            else if (_UsersInRole_UserID != null)
            {
                joins.UniqueRequired = true;

                repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserRepo();
                ent = entity as User;
                if (ent != null)
                {
                    // Clears UsersInRole_UserIDs; the AdminID branch clears UsersInRole_AdminIDs.
                    ent.UsersInRole_UserIDs = null;
                }
                if (joins.CurrentRef == null)
                {
                    sri = joins.RefRoots.Where(d => d.MemberRef == "_UsersInRole_UserID_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "UsersInRoles";
                        // UsersInRoles are joined on UserID here. The next branch joins the same
                        // set on AdminID.
                        sri.JointKeys_ = new string[] { "UserID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_UsersInRole_UserID_";
                        joins.RefRoots.Add(sri);
                    }
                }
                else
                {
                    sri = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UsersInRole_UserID_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "UsersInRoles";
                        sri.JointKeys_ = new string[] { "UserID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_UsersInRole_UserID_";
                        joins.CurrentRef.ChildRefs.Add(sri);
                        sri.ParentRef = joins.CurrentRef;
                    }
                }
                sriCurr = joins.CurrentRef;
                joins.CurrentRef = sri;
                sri.SetRef = repo;
                sqlexpr.CurrentPath = sri.GetRefPath() + ".";
                sqlexpr.PathAppended = true;

                _UsersInRole_UserID.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out cex);

                expr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UsersInRole_UserID"), cex) : "";

                joins.CurrentRef = sriCurr;
            }
            else if (_UsersInRole_AdminID != null)
            {
                joins.UniqueRequired = true;

                repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserRepo();
                ent = entity as User;
                if (ent != null)
                {
                    ent.UsersInRole_AdminIDs = null;
                }
                if (joins.CurrentRef == null)
                {
                    sri = joins.RefRoots.Where(d => d.MemberRef == "_UsersInRole_AdminID_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "UsersInRoles";
                        // The AdminID join pairs UsersInRoles.AdminID with Users.ID, under its own
                        // MemberRef.
                        sri.JointKeys_ = new string[] { "AdminID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_UsersInRole_AdminID_";
                        joins.RefRoots.Add(sri);
                    }
                }
                else
                {
                    sri = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UsersInRole_AdminID_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "UsersInRoles";
                        sri.JointKeys_ = new string[] { "AdminID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_UsersInRole_AdminID_";
                        joins.CurrentRef.ChildRefs.Add(sri);
                        sri.ParentRef = joins.CurrentRef;
                    }
                }
                sriCurr = joins.CurrentRef;
                joins.CurrentRef = sri;
                sri.SetRef = repo;
                sqlexpr.CurrentPath = sri.GetRefPath() + ".";
                sqlexpr.PathAppended = true;

                _UsersInRole_AdminID.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out cex);

                expr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UsersInRole_AdminID"), cex) : "";

                joins.CurrentRef = sriCurr;
            }
            else if (_UsersRoleHistory_UserID != null)
            {
                joins.UniqueRequired = true;

                repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserRepo();
                ent = entity as User;
                if (ent != null)
                {
                    // Clears UsersRoleHistory_UserIDs; the last branch clears
                    // UsersRoleHistory_OperatorIDs.
                    ent.UsersRoleHistory_UserIDs = null;
                }
                if (joins.CurrentRef == null)
                {
                    sri = joins.RefRoots.Where(d => d.MemberRef == "_UsersRoleHistory_UserID_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "UsersRoleHistories";
                        // UsersRoleHistories are joined on UserID here and on OperatorID in the
                        // last branch.
                        sri.JointKeys_ = new string[] { "UserID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_UsersRoleHistory_UserID_";
                        joins.RefRoots.Add(sri);
                    }
                }
                else
                {
                    sri = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UsersRoleHistory_UserID_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "UsersRoleHistories";
                        sri.JointKeys_ = new string[] { "UserID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_UsersRoleHistory_UserID_";
                        joins.CurrentRef.ChildRefs.Add(sri);
                        sri.ParentRef = joins.CurrentRef;
                    }
                }
                sriCurr = joins.CurrentRef;
                joins.CurrentRef = sri;
                sri.SetRef = repo;
                sqlexpr.CurrentPath = sri.GetRefPath() + ".";
                sqlexpr.PathAppended = true;

                _UsersRoleHistory_UserID.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out cex);

                expr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UsersRoleHistory_UserID"), cex) : "";

                joins.CurrentRef = sriCurr;
            }
            else if (_UsersRoleHistory_OperatorID != null)
            {
                joins.UniqueRequired = true;

                repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserRepo();
                ent = entity as User;
                if (ent != null)
                {
                    ent.UsersRoleHistory_OperatorIDs = null;
                }
                if (joins.CurrentRef == null)
                {
                    sri = joins.RefRoots.Where(d => d.MemberRef == "_UsersRoleHistory_OperatorID_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "UsersRoleHistories";
                        // The OperatorID join pairs UsersRoleHistories.OperatorID with Users.ID.
                        // This is the last relation tested before the call falls through to
                        // base.SqlChainTrans.
                        sri.JointKeys_ = new string[] { "OperatorID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_UsersRoleHistory_OperatorID_";
                        joins.RefRoots.Add(sri);
                    }
                }
                else
                {
                    sri = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UsersRoleHistory_OperatorID_").SingleOrDefault();
                    if (sri == null)
                    {
                        sri = new SetRefInfo();
                        sri.JointSetPath_ = rspecs.mapSchema("dbo");
                        sri.JointSetName_ = "UsersRoleHistories";
                        sri.JointKeys_ = new string[] { "OperatorID" };
                        sri.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sri.CurrSetName_ = "Users";
                        sri.CurrKeys_ = new string[] { "ID" };
                        sri.MemberRef = "_UsersRoleHistory_OperatorID_";
                        joins.CurrentRef.ChildRefs.Add(sri);
                        sri.ParentRef = joins.CurrentRef;
                    }
                }
                sriCurr = joins.CurrentRef;
                joins.CurrentRef = sri;
                sri.SetRef = repo;
                sqlexpr.CurrentPath = sri.GetRefPath() + ".";
                sqlexpr.PathAppended = true;

                _UsersRoleHistory_OperatorID.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out cex);

                expr = translatestr ? string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UsersRoleHistory_OperatorID"), cex) : "";

                // After this restore, CurrentRef matches its value on entry. Every relation branch
                // ends the same way, so callers see the join tree's current node unchanged.
                joins.CurrentRef = sriCurr;
            }
            else

            base.SqlChainTrans(cntx, rspecs, sqlexpr, joins, entity, translatestr, out expr);
        }

    }
}
