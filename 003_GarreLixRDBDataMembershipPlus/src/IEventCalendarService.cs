/*
 * Declares the REST and SOAP WCF contracts for EventCalendar entities, with the same operation
 * signatures in both. Besides query, paging and change operations, it declares Constraint-named
 * queries that add an EventCalendarSetConstraints argument. It also declares operations that take
 * a whole EventCalendar and return one related object or a related set, and a pair that reads and
 * writes a description string by key. Entities are keyed by a string _ID. Because the two
 * interfaces are separate declarations, any change to an operation has to be made in both for the
 * JSON and SOAP endpoints to stay equivalent.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// REST contract of EventCalendarService (webHttpBinding): the public operations of EventCalendarServiceImpl,
	/// each a POST with a wrapped JSON body.
	/// </summary>
	[ServiceContract]
	public interface IEventCalendarService
	{
		/// <summary>
		/// Wrapped body style is what allows several parameters in one JSON body; with Bare style
		/// WCF accepts only one body parameter, so switching styles would break every
		/// multi-argument operation below. Each URL segment is the method name because no
		/// UriTemplate is given.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		EventCalendarSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// A void request-reply call, not IsOneWay: the client still blocks until the service
		/// returns or faults.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void EnqueueNewOrUpdateEntities(CallContext cntx, EventCalendarSet set, EventCalendar[] entities);

		/// <summary>
		/// Counterpart of EnqueueNewOrUpdateEntities that returns a ChangeOpResults over
		/// EventCalendarUpdateResult, for callers that need the outcome.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ChangeOpResults<EventCalendarUpdateResult> AddOrUpdateEntities(CallContext cntx, EventCalendarSet set, EventCalendar[] entities);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		OperationResults DeleteEntities(CallContext cntx, EventCalendarSet set, EventCalendar[] entities);

		/// <summary>
		/// Paging takes the previous last EventCalendar as prevlast, posted as a whole object.
		/// NextPageBlock returns an EventCalendarPageBlock, while GetPageItems returns a plain
		/// sequence.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		EventCalendarPageBlock NextPageBlock(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr, EventCalendar prevlast);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<EventCalendar> GetPageItems(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr, EventCalendar prevlast);

		/// <summary>
		/// The count comes back as a JSON number wrapped in a member named QueryEntityCountResult.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long QueryEntityCount(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<EventCalendar> QueryDatabase(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<EventCalendar> QueryDatabaseLimited(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// Constraint operations mirror the plain query ones but add an EventCalendarSetConstraints
		/// argument after set, so clients send an extra JSON member named constraints.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long ConstraintQueryEntityCount(CallContext cntx, EventCalendarSet set, EventCalendarSetConstraints constraints, QueryExpresion qexpr);

		/// <summary>
		/// This is the only constraint operation that takes an array of constraint sets, named
		/// cnstSets; it returns an array of ConstraintsPtr rather than entities.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, EventCalendarSet set, EventCalendarSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<EventCalendar> ConstraintQuery(CallContext cntx, EventCalendarSet set, EventCalendarSetConstraints constraints, QueryExpresion qexpr);

		/// <summary>
		/// Like ConstraintQuery, with a trailing int maxRecords.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<EventCalendar> ConstraintQueryLimited(CallContext cntx, EventCalendarSet set, EventCalendarSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// Each reference operation posts a whole EventCalendar, not only its key, and returns a
		/// single object of the referenced type.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		Application_ MaterializeApplication_Ref(CallContext cntx, EventCalendar entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		EventType MaterializeEventTypeRef(CallContext cntx, EventCalendar entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserGroup MaterializeUserGroupRef(CallContext cntx, EventCalendar entity);

		/// <summary>
		/// MaterializeUser_UserID and MaterializeUser_CreatedUserID share a signature and return
		/// type, so only the operation name, and with it the URL and SOAP action, tells them apart.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		User MaterializeUser_UserID(CallContext cntx, EventCalendar entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		User MaterializeUser_CreatedUserID(CallContext cntx, EventCalendar entity);

		/// <summary>
		/// Returns an EventCalendarSetConstraintsColl rather than entities. Besides set and qexpr
		/// it takes an int max and a string nextId, sent under those member names.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		EventCalendarSetConstraintsColl QuerySetConstraints(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr, int max, string nextId);

		/// <summary>
		/// Set and All variants come in pairs: the first returns the related set object, the second
		/// a sequence of the related entities, both from a posted EventCalendar.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		EventCalendarShareCircleSet MaterializeEventCalendarShareCircles(CallContext cntx, EventCalendar entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<EventCalendarShareCircle> MaterializeAllEventCalendarShareCircles(CallContext cntx, EventCalendar entity);

		/// <summary>
		/// Same Set and All pattern for NotificationTaskSchedule, again taking a posted
		/// EventCalendar.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		NotificationTaskScheduleSet MaterializeNotificationTaskSchedules(CallContext cntx, EventCalendar entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<NotificationTaskSchedule> MaterializeAllNotificationTaskSchedules(CallContext cntx, EventCalendar entity);

		/// <summary>
		/// The key is a string here, unlike the int key of CommunicationType, so JSON clients send
		/// _ID as a string member.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		EventCalendar LoadEntityByKey(CallContext cntx, string _ID);

		/// <summary>
		/// futherDrillSets is matched by exact name in the JSON body, so its spelling is part of
		/// the contract alongside the excludedSets array.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		EventCalendar LoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		List<EventCalendar> LoadEntityByNature(CallContext cntx, string _ID);

		/// <summary>
		/// LoadEntityByNature's neighbours LoadEntityDescription and UpdateEntityDescription move
		/// the description as a bare string keyed by _ID, apart from the EventCalendar object. The
		/// update, though void, is still request-reply.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		string LoadEntityDescription(CallContext cntx, string _ID);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void UpdateEntityDescription(CallContext cntx, string _ID, string data);

		/// <summary>
		/// Takes no set or query expression, only the list of QToken, which travels as a JSON
		/// array.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		/// <summary>
		/// Filter options take the current qexpr plus a raw string tkstr.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}

	/// <summary>
	/// SOAP contract of EventCalendarService2 (basicHttpBinding): the same operations.
	/// </summary>
	[ServiceContract]
	public interface IEventCalendarService2
	{
		/// <summary>
		/// This SOAP contract mirrors the one above but has no WebInvoke. WCF rejects overloaded
		/// methods sharing an operation name, so names must stay unique within each interface,
		/// while repeating them across the two contracts is allowed.
		/// </summary>
		[OperationContract]
		EventCalendarSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, EventCalendarSet set, EventCalendar[] entities);

		[OperationContract]
		ChangeOpResults<EventCalendarUpdateResult> AddOrUpdateEntities(CallContext cntx, EventCalendarSet set, EventCalendar[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, EventCalendarSet set, EventCalendar[] entities);

		[OperationContract]
		EventCalendarPageBlock NextPageBlock(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr, EventCalendar prevlast);

		[OperationContract]
		IEnumerable<EventCalendar> GetPageItems(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr, EventCalendar prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<EventCalendar> QueryDatabase(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<EventCalendar> QueryDatabaseLimited(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, EventCalendarSet set, EventCalendarSetConstraints constraints, QueryExpresion qexpr);

		/// <summary>
		/// Keeps the same ConstraintsFindMatches signature as the REST contract, so a change to the
		/// ConstraintsPtr result affects both endpoints.
		/// </summary>
		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, EventCalendarSet set, EventCalendarSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<EventCalendar> ConstraintQuery(CallContext cntx, EventCalendarSet set, EventCalendarSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<EventCalendar> ConstraintQueryLimited(CallContext cntx, EventCalendarSet set, EventCalendarSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		Application_ MaterializeApplication_Ref(CallContext cntx, EventCalendar entity);

		[OperationContract]
		EventType MaterializeEventTypeRef(CallContext cntx, EventCalendar entity);

		[OperationContract]
		UserGroup MaterializeUserGroupRef(CallContext cntx, EventCalendar entity);

		[OperationContract]
		User MaterializeUser_UserID(CallContext cntx, EventCalendar entity);

		[OperationContract]
		User MaterializeUser_CreatedUserID(CallContext cntx, EventCalendar entity);

		[OperationContract]
		EventCalendarSetConstraintsColl QuerySetConstraints(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr, int max, string nextId);

		[OperationContract]
		EventCalendarShareCircleSet MaterializeEventCalendarShareCircles(CallContext cntx, EventCalendar entity);

		[OperationContract]
		IEnumerable<EventCalendarShareCircle> MaterializeAllEventCalendarShareCircles(CallContext cntx, EventCalendar entity);

		[OperationContract]
		NotificationTaskScheduleSet MaterializeNotificationTaskSchedules(CallContext cntx, EventCalendar entity);

		[OperationContract]
		IEnumerable<NotificationTaskSchedule> MaterializeAllNotificationTaskSchedules(CallContext cntx, EventCalendar entity);

		[OperationContract]
		EventCalendar LoadEntityByKey(CallContext cntx, string _ID);

		[OperationContract]
		EventCalendar LoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<EventCalendar> LoadEntityByNature(CallContext cntx, string _ID);

		/// <summary>
		/// Description pair mirrored from the REST contract; the string _ID key matches
		/// LoadEntityByKey.
		/// </summary>
		[OperationContract]
		string LoadEntityDescription(CallContext cntx, string _ID);

		[OperationContract]
		void UpdateEntityDescription(CallContext cntx, string _ID, string data);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
