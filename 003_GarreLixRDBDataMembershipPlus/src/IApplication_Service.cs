/*
 * Both interfaces list the same operations over Application_, so adding or renaming one means
 * mirroring it in the other, and any implementing class must supply every method. The first binds
 * each operation to an HTTP POST; with no UriTemplate given, its URI segment defaults to the
 * method name. The second keeps WCF's SOAP defaults. The operations fall into set metadata,
 * writes, paged and counted queries, one pair per related child entity, key and graph loads, and
 * query-builder helpers.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// REST contract of Application_Service (webHttpBinding): the public operations of Application_ServiceImpl,
	/// each a POST with a wrapped JSON body.
	/// </summary>
	[ServiceContract]
	public interface IApplication_Service
	{
		/// <summary>
		/// With the wrapped body style, the JSON request is an object with one member per
		/// parameter, e.g. {"cntx": {...}, "filter": "..."}, and the reply is wrapped as
		/// {"GetSetInfoResult": ...}. Parameter names are therefore part of the wire format.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		Application_Set GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// IsOneWay is not set, so the POST still waits for a reply even though it carries nothing;
		/// no per-entity outcome comes back.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void EnqueueNewOrUpdateEntities(CallContext cntx, Application_Set set, Application_[] entities);

		/// <summary>
		/// Unlike EnqueueNewOrUpdateEntities, this returns the change results in the same reply.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ChangeOpResults<Application_UpdateResult> AddOrUpdateEntities(CallContext cntx, Application_Set set, Application_[] entities);

		/// <summary>
		/// Deletion is a POST too; no operation in this contract uses the HTTP DELETE verb.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		OperationResults DeleteEntities(CallContext cntx, Application_Set set, Application_[] entities);

		/// <summary>
		/// prevlast is posted as a whole Application_ object, not as a key, and travels under the
		/// member name prevlast.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		Application_PageBlock NextPageBlock(CallContext cntx, Application_Set set, QueryExpresion qexpr, Application_ prevlast);

		/// <summary>
		/// This takes the same inputs as NextPageBlock but returns the items themselves rather than
		/// an Application_PageBlock.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<Application_> GetPageItems(CallContext cntx, Application_Set set, QueryExpresion qexpr, Application_ prevlast);

		/// <summary>
		/// The count arrives as a JSON number, so JavaScript clients lose precision on values above
		/// 2^53.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long QueryEntityCount(CallContext cntx, Application_Set set, QueryExpresion qexpr);

		/// <summary>
		/// If an implementation returns a lazily evaluated sequence, WCF enumerates it while
		/// serializing the reply, so a failure there happens after the method has returned.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<Application_> QueryDatabase(CallContext cntx, Application_Set set, QueryExpresion qexpr);

		/// <summary>
		/// maxRecords is a plain int member of the body and the only difference from QueryDatabase.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<Application_> QueryDatabaseLimited(CallContext cntx, Application_Set set, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// Each related entity has a pair of operations. The first returns a set type such as
		/// AnnouncementSet, and the second returns the records, here Announcement objects.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		AnnouncementSet MaterializeAnnouncements(CallContext cntx, Application_ entity);

		/// <summary>
		/// The whole parent Application_ is posted as entity, not just its ID.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<Announcement> MaterializeAllAnnouncements(CallContext cntx, Application_ entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		CommunicationSet MaterializeCommunications(CallContext cntx, Application_ entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<Communication> MaterializeAllCommunications(CallContext cntx, Application_ entity);

		/// <summary>
		/// EventCalendarSet is the same type that EventTypeServiceImpl.MaterializeEventCalendars
		/// fills with a SetFilter on its parent's ID.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		EventCalendarSet MaterializeEventCalendars(CallContext cntx, Application_ entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<EventCalendar> MaterializeAllEventCalendars(CallContext cntx, Application_ entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		MemberNotificationSet MaterializeMemberNotifications(CallContext cntx, Application_ entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<MemberNotification> MaterializeAllMemberNotifications(CallContext cntx, Application_ entity);

		/// <summary>
		/// Roles follow the same pair pattern, with RoleSet as the set form.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		RoleSet MaterializeRoles(CallContext cntx, Application_ entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<Role> MaterializeAllRoles(CallContext cntx, Application_ entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ShortMessageSet MaterializeShortMessages(CallContext cntx, Application_ entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<ShortMessage> MaterializeAllShortMessages(CallContext cntx, Application_ entity);

		/// <summary>
		/// SignalR host states and messages each get the same two-operation pair.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		SignalRHostStateSet MaterializeSignalRHostStates(CallContext cntx, Application_ entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<SignalRHostState> MaterializeAllSignalRHostStates(CallContext cntx, Application_ entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		SignalRMessageSet MaterializeSignalRMessages(CallContext cntx, Application_ entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<SignalRMessage> MaterializeAllSignalRMessages(CallContext cntx, Application_ entity);

		/// <summary>
		/// The user-related children (app members, details, groups and profiles) end the list of
		/// pairs, and each pair must also appear in IApplication_Service2.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserAppMemberSet MaterializeUserAppMembers(CallContext cntx, Application_ entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserAppMember> MaterializeAllUserAppMembers(CallContext cntx, Application_ entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserDetailSet MaterializeUserDetails(CallContext cntx, Application_ entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserDetail> MaterializeAllUserDetails(CallContext cntx, Application_ entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserGroupSet MaterializeUserGroups(CallContext cntx, Application_ entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserGroup> MaterializeAllUserGroups(CallContext cntx, Application_ entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserProfileSet MaterializeUserProfiles(CallContext cntx, Application_ entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserProfile> MaterializeAllUserProfiles(CallContext cntx, Application_ entity);

		/// <summary>
		/// The key is a string here, unlike the int key taken by
		/// EventTypeServiceImpl.LoadEntityByKey.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		Application_ LoadEntityByKey(CallContext cntx, string _ID);

		/// <summary>
		/// Both set lists are sent as JSON arrays, and futherDrillSets is the wire name exactly as
		/// spelled.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		Application_ LoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		/// <summary>
		/// The lookup goes by _Name, and the List result serializes as a JSON array.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		List<Application_> LoadEntityByNature(CallContext cntx, string _Name);

		/// <summary>
		/// This takes the current list of QToken sorters and returns TokenOptions.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		/// <summary>
		/// The partial token text tkstr travels next to the query expression as a separate string
		/// member.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}

	/// <summary>
	/// SOAP contract of Application_Service2 (basicHttpBinding): the same operations.
	/// </summary>
	[ServiceContract]
	public interface IApplication_Service2
	{
		/// <summary>
		/// Without WebInvoke, each SOAP action is formed from the contract namespace, the interface
		/// name and the method name. Renaming IApplication_Service2 or a method therefore changes
		/// the action clients send.
		/// </summary>
		[OperationContract]
		Application_Set GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// IsOneWay stays false, so SOAP callers also wait for an empty reply.
		/// </summary>
		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, Application_Set set, Application_[] entities);

		[OperationContract]
		ChangeOpResults<Application_UpdateResult> AddOrUpdateEntities(CallContext cntx, Application_Set set, Application_[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, Application_Set set, Application_[] entities);

		/// <summary>
		/// The paging operations take the same prevlast object as the REST contract.
		/// </summary>
		[OperationContract]
		Application_PageBlock NextPageBlock(CallContext cntx, Application_Set set, QueryExpresion qexpr, Application_ prevlast);

		[OperationContract]
		IEnumerable<Application_> GetPageItems(CallContext cntx, Application_Set set, QueryExpresion qexpr, Application_ prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, Application_Set set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<Application_> QueryDatabase(CallContext cntx, Application_Set set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<Application_> QueryDatabaseLimited(CallContext cntx, Application_Set set, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// The child-set pairs mirror the REST contract one for one, in the same order.
		/// </summary>
		[OperationContract]
		AnnouncementSet MaterializeAnnouncements(CallContext cntx, Application_ entity);

		[OperationContract]
		IEnumerable<Announcement> MaterializeAllAnnouncements(CallContext cntx, Application_ entity);

		[OperationContract]
		CommunicationSet MaterializeCommunications(CallContext cntx, Application_ entity);

		[OperationContract]
		IEnumerable<Communication> MaterializeAllCommunications(CallContext cntx, Application_ entity);

		[OperationContract]
		EventCalendarSet MaterializeEventCalendars(CallContext cntx, Application_ entity);

		[OperationContract]
		IEnumerable<EventCalendar> MaterializeAllEventCalendars(CallContext cntx, Application_ entity);

		[OperationContract]
		MemberNotificationSet MaterializeMemberNotifications(CallContext cntx, Application_ entity);

		[OperationContract]
		IEnumerable<MemberNotification> MaterializeAllMemberNotifications(CallContext cntx, Application_ entity);

		[OperationContract]
		RoleSet MaterializeRoles(CallContext cntx, Application_ entity);

		[OperationContract]
		IEnumerable<Role> MaterializeAllRoles(CallContext cntx, Application_ entity);

		[OperationContract]
		ShortMessageSet MaterializeShortMessages(CallContext cntx, Application_ entity);

		[OperationContract]
		IEnumerable<ShortMessage> MaterializeAllShortMessages(CallContext cntx, Application_ entity);

		[OperationContract]
		SignalRHostStateSet MaterializeSignalRHostStates(CallContext cntx, Application_ entity);

		[OperationContract]
		IEnumerable<SignalRHostState> MaterializeAllSignalRHostStates(CallContext cntx, Application_ entity);

		[OperationContract]
		SignalRMessageSet MaterializeSignalRMessages(CallContext cntx, Application_ entity);

		[OperationContract]
		IEnumerable<SignalRMessage> MaterializeAllSignalRMessages(CallContext cntx, Application_ entity);

		[OperationContract]
		UserAppMemberSet MaterializeUserAppMembers(CallContext cntx, Application_ entity);

		[OperationContract]
		IEnumerable<UserAppMember> MaterializeAllUserAppMembers(CallContext cntx, Application_ entity);

		[OperationContract]
		UserDetailSet MaterializeUserDetails(CallContext cntx, Application_ entity);

		[OperationContract]
		IEnumerable<UserDetail> MaterializeAllUserDetails(CallContext cntx, Application_ entity);

		[OperationContract]
		UserGroupSet MaterializeUserGroups(CallContext cntx, Application_ entity);

		[OperationContract]
		IEnumerable<UserGroup> MaterializeAllUserGroups(CallContext cntx, Application_ entity);

		[OperationContract]
		UserProfileSet MaterializeUserProfiles(CallContext cntx, Application_ entity);

		[OperationContract]
		IEnumerable<UserProfile> MaterializeAllUserProfiles(CallContext cntx, Application_ entity);

		/// <summary>
		/// The key is a string and the nature lookup goes by name, as in the REST contract.
		/// </summary>
		[OperationContract]
		Application_ LoadEntityByKey(CallContext cntx, string _ID);

		[OperationContract]
		Application_ LoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<Application_> LoadEntityByNature(CallContext cntx, string _Name);

		/// <summary>
		/// The query-builder helpers close the contract, matching the last two REST operations.
		/// </summary>
		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
