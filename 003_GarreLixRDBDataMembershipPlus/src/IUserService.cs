/*
 * Declares two WCF service contracts with matching User operations. One is exposed as HTTP POST
 * with JSON bodies, and the other as SOAP operations. Besides the set, query, paging and lookup
 * operations, it has many Materialize operations. Each takes a whole User and returns one related
 * set or item collection. Those operations come in pairs: one returns a Set type, and its "All"
 * twin returns an IEnumerable of the element type. Unlike the other entity contracts, the User key
 * is a string. The two interfaces keep identical signatures, so a change to one needs the same
 * change in the other.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// REST contract of UserService (webHttpBinding): the public operations of UserServiceImpl,
	/// each a POST with a wrapped JSON body.
	/// </summary>
	[ServiceContract]
	public interface IUserService
	{
		/// <summary>
		/// No UriTemplate is set, so each operation is reached at the endpoint address plus "/"
		/// plus the method name, for example ".../GetSetInfo". The wrapped style names the JSON
		/// members after the parameters, {"cntx": {...}, "filter": "..."}, and places the result
		/// under "GetSetInfoResult". Renaming a method or a parameter changes the request clients
		/// must send.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// OperationContract leaves IsOneWay false, so the HTTP caller of this void operation still
		/// waits for a reply. The request has three members: "cntx", "set" and an "entities" array
		/// of User objects.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void EnqueueNewOrUpdateEntities(CallContext cntx, UserSet set, User[] entities);

		/// <summary>
		/// This operation takes the same members as the enqueue operation and returns a
		/// ChangeOpResults of UserUpdateResult under "AddOrUpdateEntitiesResult".
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ChangeOpResults<UserUpdateResult> AddOrUpdateEntities(CallContext cntx, UserSet set, User[] entities);

		/// <summary>
		/// The request has the same shape as the write operations above, and the reply is an
		/// OperationResults.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		OperationResults DeleteEntities(CallContext cntx, UserSet set, User[] entities);

		/// <summary>
		/// NextPageBlock and GetPageItems share the parameters "cntx", "set", "qexpr" and
		/// "prevlast" and differ only in return type. prevlast is a whole serialized User, not its
		/// string key.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserPageBlock NextPageBlock(CallContext cntx, UserSet set, QueryExpresion qexpr, User prevlast);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<User> GetPageItems(CallContext cntx, UserSet set, QueryExpresion qexpr, User prevlast);

		/// <summary>
		/// The count is a long and travels as a plain JSON number under "QueryEntityCountResult".
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long QueryEntityCount(CallContext cntx, UserSet set, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<User> QueryDatabase(CallContext cntx, UserSet set, QueryExpresion qexpr);

		/// <summary>
		/// WCF rejects two operations with the same name in one contract, so this capped form of
		/// QueryDatabase has its own name. maxRecords must be a JSON number within the Int32 range.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<User> QueryDatabaseLimited(CallContext cntx, UserSet set, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// Every Materialize operation takes the full User as a member named "entity", so all of
		/// its serialized fields are sent even though the operation relates to only one collection.
		/// The Set form returns AnnouncementSet, and the All form returns Announcement items as a
		/// JSON array.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		AnnouncementSet MaterializeAnnouncements(CallContext cntx, User entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<Announcement> MaterializeAllAnnouncements(CallContext cntx, User entity);

		/// <summary>
		/// This pair follows the same pattern: the Set form returns a CommunicationSet, and the All
		/// form returns Communication items.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		CommunicationSet MaterializeCommunications(CallContext cntx, User entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<Communication> MaterializeAllCommunications(CallContext cntx, User entity);

		/// <summary>
		/// Two pairs return EventCalendar data for a User: this one with the _UserIDs suffix and
		/// the next with _CreatedUserIDs. Because the types are the same, the method name is the
		/// only thing a client uses to choose between them.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		EventCalendarSet MaterializeEventCalendar_UserIDs(CallContext cntx, User entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<EventCalendar> MaterializeAllEventCalendar_UserIDs(CallContext cntx, User entity);

		/// <summary>
		/// This pair returns the same EventCalendarSet and EventCalendar types as the _UserIDs pair
		/// above. Only the method name, and so the URI, differs.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		EventCalendarSet MaterializeEventCalendar_CreatedUserIDs(CallContext cntx, User entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<EventCalendar> MaterializeAllEventCalendar_CreatedUserIDs(CallContext cntx, User entity);

		/// <summary>
		/// The Set form returns a MemberNotificationSet, and the All form returns
		/// MemberNotification items.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		MemberNotificationSet MaterializeMemberNotifications(CallContext cntx, User entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<MemberNotification> MaterializeAllMemberNotifications(CallContext cntx, User entity);

		/// <summary>
		/// The Set form returns a NotificationTaskScheduleSet, and the All form returns
		/// NotificationTaskSchedule items.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		NotificationTaskScheduleSet MaterializeNotificationTaskSchedules(CallContext cntx, User entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<NotificationTaskSchedule> MaterializeAllNotificationTaskSchedules(CallContext cntx, User entity);

		/// <summary>
		/// The Set form returns a ShortMessageAudienceSet, and the All form returns
		/// ShortMessageAudience items.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ShortMessageAudienceSet MaterializeShortMessageAudiences(CallContext cntx, User entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<ShortMessageAudience> MaterializeAllShortMessageAudiences(CallContext cntx, User entity);

		/// <summary>
		/// The _FromIDs and _ToIDs pairs both return ShortMessageSet and ShortMessage, so the
		/// suffix in the operation name is what selects between them.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ShortMessageSet MaterializeShortMessage_FromIDs(CallContext cntx, User entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<ShortMessage> MaterializeAllShortMessage_FromIDs(CallContext cntx, User entity);

		/// <summary>
		/// This pair has the same types as the _FromIDs pair, and its URI ends in
		/// MaterializeShortMessage_ToIDs or MaterializeAllShortMessage_ToIDs.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ShortMessageSet MaterializeShortMessage_ToIDs(CallContext cntx, User entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<ShortMessage> MaterializeAllShortMessage_ToIDs(CallContext cntx, User entity);

		/// <summary>
		/// The Set form returns a UserAppMemberSet, and the All form returns UserAppMember items.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserAppMemberSet MaterializeUserAppMembers(CallContext cntx, User entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserAppMember> MaterializeAllUserAppMembers(CallContext cntx, User entity);

		/// <summary>
		/// The _FromUserIDs and _ToUserIDs pairs for UserAssociation share their types, so a client
		/// chooses the relation only by the operation name.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserAssociationSet MaterializeUserAssociation_FromUserIDs(CallContext cntx, User entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserAssociation> MaterializeAllUserAssociation_FromUserIDs(CallContext cntx, User entity);

		/// <summary>
		/// This pair returns the same UserAssociationSet and UserAssociation types as the
		/// _FromUserIDs pair above.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserAssociationSet MaterializeUserAssociation_ToUserIDs(CallContext cntx, User entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserAssociation> MaterializeAllUserAssociation_ToUserIDs(CallContext cntx, User entity);

		/// <summary>
		/// UserAssocInvitation follows the same From/To split as UserAssociation: two pairs with
		/// identical types and different operation names.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserAssocInvitationSet MaterializeUserAssocInvitation_FromUserIDs(CallContext cntx, User entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserAssocInvitation> MaterializeAllUserAssocInvitation_FromUserIDs(CallContext cntx, User entity);

		/// <summary>
		/// This pair returns the same types as the _FromUserIDs invitation pair above.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserAssocInvitationSet MaterializeUserAssocInvitation_ToUserIDs(CallContext cntx, User entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserAssocInvitation> MaterializeAllUserAssocInvitation_ToUserIDs(CallContext cntx, User entity);

		/// <summary>
		/// The Set form returns a UserDetailSet, and the All form returns UserDetail items.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserDetailSet MaterializeUserDetails(CallContext cntx, User entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserDetail> MaterializeAllUserDetails(CallContext cntx, User entity);

		/// <summary>
		/// The Set form returns a UserGroupMemberSet, and the All form returns UserGroupMember
		/// items.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserGroupMemberSet MaterializeUserGroupMembers(CallContext cntx, User entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserGroupMember> MaterializeAllUserGroupMembers(CallContext cntx, User entity);

		/// <summary>
		/// The Set form returns a UserProfileSet, and the All form returns UserProfile items, the
		/// same element type that IUserProfileTypeService materializes from a UserProfileType.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserProfileSet MaterializeUserProfiles(CallContext cntx, User entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserProfile> MaterializeAllUserProfiles(CallContext cntx, User entity);

		/// <summary>
		/// UsersInRole has two pairs with identical types, _UserIDs and _AdminIDs, told apart only
		/// by name.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UsersInRoleSet MaterializeUsersInRole_UserIDs(CallContext cntx, User entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UsersInRole> MaterializeAllUsersInRole_UserIDs(CallContext cntx, User entity);

		/// <summary>
		/// This pair returns the same UsersInRoleSet and UsersInRole types as the _UserIDs pair.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UsersInRoleSet MaterializeUsersInRole_AdminIDs(CallContext cntx, User entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UsersInRole> MaterializeAllUsersInRole_AdminIDs(CallContext cntx, User entity);

		/// <summary>
		/// UsersRoleHistory also has two pairs with identical types, _UserIDs and _OperatorIDs.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UsersRoleHistorySet MaterializeUsersRoleHistory_UserIDs(CallContext cntx, User entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UsersRoleHistory> MaterializeAllUsersRoleHistory_UserIDs(CallContext cntx, User entity);

		/// <summary>
		/// This pair returns the same UsersRoleHistorySet and UsersRoleHistory types as the
		/// _UserIDs pair above.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UsersRoleHistorySet MaterializeUsersRoleHistory_OperatorIDs(CallContext cntx, User entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UsersRoleHistory> MaterializeAllUsersRoleHistory_OperatorIDs(CallContext cntx, User entity);

		/// <summary>
		/// The User key is a string, so the request carries it as a JSON string, for example
		/// {"cntx": {...}, "_ID": "..."}, unlike the int keys of the type services.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		User LoadEntityByKey(CallContext cntx, string _ID);

		/// <summary>
		/// Both arrays are sent as JSON arrays under their parameter names, and the key is the same
		/// string _ID as in LoadEntityByKey.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		User LoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		/// <summary>
		/// This lookup takes a single string, sent as {"cntx": {...}, "_Username": "..."}. It
		/// returns a List, serialized as a JSON array.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		List<User> LoadEntityByNature(CallContext cntx, string _Username);

		/// <summary>
		/// The sorters are sent as a JSON array of QToken values. GetNextFilterOps below takes a
		/// query expression and a string, and both return TokenOptions.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}

	/// <summary>
	/// SOAP contract of UserService2 (basicHttpBinding): the same operations.
	/// </summary>
	[ServiceContract]
	public interface IUserService2
	{
		/// <summary>
		/// These operations carry no WebInvoke, so they are SOAP operations. With no Namespace or
		/// Name on the ServiceContract, each action is formed from WCF's default namespace, the
		/// interface name and the method name. Renaming IUserService2 or any method changes the
		/// actions clients must send.
		/// </summary>
		[OperationContract]
		UserSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// Void still means request-reply here, because IsOneWay is left false, so the SOAP caller
		/// receives a reply message.
		/// </summary>
		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, UserSet set, User[] entities);

		[OperationContract]
		ChangeOpResults<UserUpdateResult> AddOrUpdateEntities(CallContext cntx, UserSet set, User[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, UserSet set, User[] entities);

		[OperationContract]
		UserPageBlock NextPageBlock(CallContext cntx, UserSet set, QueryExpresion qexpr, User prevlast);

		[OperationContract]
		IEnumerable<User> GetPageItems(CallContext cntx, UserSet set, QueryExpresion qexpr, User prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, UserSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<User> QueryDatabase(CallContext cntx, UserSet set, QueryExpresion qexpr);

		/// <summary>
		/// As in the JSON contract, this variant needs its own name, because operation names must
		/// be unique per contract.
		/// </summary>
		[OperationContract]
		IEnumerable<User> QueryDatabaseLimited(CallContext cntx, UserSet set, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// In SOAP the User travels as a body element named "entity", serialized whole. The
		/// Materialize pairs that follow have the same return types as their JSON counterparts.
		/// </summary>
		[OperationContract]
		AnnouncementSet MaterializeAnnouncements(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<Announcement> MaterializeAllAnnouncements(CallContext cntx, User entity);

		[OperationContract]
		CommunicationSet MaterializeCommunications(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<Communication> MaterializeAllCommunications(CallContext cntx, User entity);

		/// <summary>
		/// As in the JSON contract, the _UserIDs and _CreatedUserIDs pairs share EventCalendar
		/// types and differ only by operation name and action.
		/// </summary>
		[OperationContract]
		EventCalendarSet MaterializeEventCalendar_UserIDs(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<EventCalendar> MaterializeAllEventCalendar_UserIDs(CallContext cntx, User entity);

		[OperationContract]
		EventCalendarSet MaterializeEventCalendar_CreatedUserIDs(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<EventCalendar> MaterializeAllEventCalendar_CreatedUserIDs(CallContext cntx, User entity);

		[OperationContract]
		MemberNotificationSet MaterializeMemberNotifications(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<MemberNotification> MaterializeAllMemberNotifications(CallContext cntx, User entity);

		[OperationContract]
		NotificationTaskScheduleSet MaterializeNotificationTaskSchedules(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<NotificationTaskSchedule> MaterializeAllNotificationTaskSchedules(CallContext cntx, User entity);

		[OperationContract]
		ShortMessageAudienceSet MaterializeShortMessageAudiences(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<ShortMessageAudience> MaterializeAllShortMessageAudiences(CallContext cntx, User entity);

		/// <summary>
		/// The _FromIDs and _ToIDs short message pairs share their types, so only the SOAP action
		/// distinguishes them.
		/// </summary>
		[OperationContract]
		ShortMessageSet MaterializeShortMessage_FromIDs(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<ShortMessage> MaterializeAllShortMessage_FromIDs(CallContext cntx, User entity);

		[OperationContract]
		ShortMessageSet MaterializeShortMessage_ToIDs(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<ShortMessage> MaterializeAllShortMessage_ToIDs(CallContext cntx, User entity);

		[OperationContract]
		UserAppMemberSet MaterializeUserAppMembers(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<UserAppMember> MaterializeAllUserAppMembers(CallContext cntx, User entity);

		/// <summary>
		/// The UserAssociation _FromUserIDs and _ToUserIDs pairs share their types and differ only
		/// by action.
		/// </summary>
		[OperationContract]
		UserAssociationSet MaterializeUserAssociation_FromUserIDs(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<UserAssociation> MaterializeAllUserAssociation_FromUserIDs(CallContext cntx, User entity);

		[OperationContract]
		UserAssociationSet MaterializeUserAssociation_ToUserIDs(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<UserAssociation> MaterializeAllUserAssociation_ToUserIDs(CallContext cntx, User entity);

		/// <summary>
		/// The invitation pairs follow the same From/To split, with identical types on both sides.
		/// </summary>
		[OperationContract]
		UserAssocInvitationSet MaterializeUserAssocInvitation_FromUserIDs(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<UserAssocInvitation> MaterializeAllUserAssocInvitation_FromUserIDs(CallContext cntx, User entity);

		[OperationContract]
		UserAssocInvitationSet MaterializeUserAssocInvitation_ToUserIDs(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<UserAssocInvitation> MaterializeAllUserAssocInvitation_ToUserIDs(CallContext cntx, User entity);

		[OperationContract]
		UserDetailSet MaterializeUserDetails(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<UserDetail> MaterializeAllUserDetails(CallContext cntx, User entity);

		[OperationContract]
		UserGroupMemberSet MaterializeUserGroupMembers(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<UserGroupMember> MaterializeAllUserGroupMembers(CallContext cntx, User entity);

		[OperationContract]
		UserProfileSet MaterializeUserProfiles(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<UserProfile> MaterializeAllUserProfiles(CallContext cntx, User entity);

		/// <summary>
		/// The _UserIDs and _AdminIDs pairs both return UsersInRole types.
		/// </summary>
		[OperationContract]
		UsersInRoleSet MaterializeUsersInRole_UserIDs(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<UsersInRole> MaterializeAllUsersInRole_UserIDs(CallContext cntx, User entity);

		[OperationContract]
		UsersInRoleSet MaterializeUsersInRole_AdminIDs(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<UsersInRole> MaterializeAllUsersInRole_AdminIDs(CallContext cntx, User entity);

		/// <summary>
		/// The _UserIDs and _OperatorIDs pairs both return UsersRoleHistory types.
		/// </summary>
		[OperationContract]
		UsersRoleHistorySet MaterializeUsersRoleHistory_UserIDs(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<UsersRoleHistory> MaterializeAllUsersRoleHistory_UserIDs(CallContext cntx, User entity);

		[OperationContract]
		UsersRoleHistorySet MaterializeUsersRoleHistory_OperatorIDs(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<UsersRoleHistory> MaterializeAllUsersRoleHistory_OperatorIDs(CallContext cntx, User entity);

		/// <summary>
		/// The string key becomes a body element named "_ID", and the underscore is part of the
		/// element name.
		/// </summary>
		[OperationContract]
		User LoadEntityByKey(CallContext cntx, string _ID);

		[OperationContract]
		User LoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		/// <summary>
		/// The single string parameter appears in the body as an element named "_Username";
		/// renaming it changes the message contract.
		/// </summary>
		[OperationContract]
		List<User> LoadEntityByNature(CallContext cntx, string _Username);

		/// <summary>
		/// The sorters list is a collection of QToken values. GetNextFilterOps below takes a query
		/// expression and a string, and both return TokenOptions as in the JSON contract.
		/// </summary>
		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
