/*
 * Declares two WCF service contracts for NotificationTaskSchedule entities with identical
 * operation lists: one exposed as JSON over HTTP POST, the other as plain operation contracts with
 * no web attributes. Each call takes a CallContext first, then either a
 * NotificationTaskScheduleSet with an entity array, query and constraint objects, or the two
 * string key parts _EventID and _NotificationID. The interfaces do not inherit from each other, so
 * an operation added, removed or changed in one has to be repeated in the other by hand. Because
 * the signatures match, one class implementing both can serve each pair with a single public
 * method.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// REST contract of NotificationTaskScheduleService (webHttpBinding): the public operations of NotificationTaskScheduleServiceImpl,
	/// each a POST with a wrapped JSON body.
	/// </summary>
	[ServiceContract]
	public interface INotificationTaskScheduleService
	{
		/// <summary>
		/// With no UriTemplate, WebInvoke maps the operation to the relative address given by its
		/// method name, so this call is a POST to the endpoint address plus /GetSetInfo, and
		/// renaming the method moves that URL. Wrapped body style makes the request one JSON object
		/// whose members are named after the parameters, for example {"cntx": {...}, "filter":
		/// "..."}, and wraps the reply as {"GetSetInfoResult": {...}}.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		NotificationTaskScheduleSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// The return type is void but IsOneWay is not set, so the operation is still
		/// request-reply: the caller waits for the reply message and receives any fault.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void EnqueueNewOrUpdateEntities(CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskSchedule[] entities);

		/// <summary>
		/// Takes the same set-plus-array body as the enqueue call above but returns a
		/// ChangeOpResults of NotificationTaskScheduleUpdateResult, so callers that need a result
		/// object use this operation.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ChangeOpResults<NotificationTaskScheduleUpdateResult> AddOrUpdateEntities(CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskSchedule[] entities);

		/// <summary>
		/// Returns OperationResults, a different result type from the ChangeOpResults of
		/// AddOrUpdateEntities.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		OperationResults DeleteEntities(CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskSchedule[] entities);

		/// <summary>
		/// prevlast is a whole NotificationTaskSchedule sent in the body, not a key; it travels
		/// beside qexpr as the JSON members "prevlast" and "qexpr", so both parameter names are
		/// part of the wire format.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		NotificationTaskSchedulePageBlock NextPageBlock(CallContext cntx, NotificationTaskScheduleSet set, QueryExpresion qexpr, NotificationTaskSchedule prevlast);

		/// <summary>
		/// If the implementation returns a deferred sequence, WCF enumerates it while serializing
		/// the reply, after the method has returned, so an exception raised during enumeration
		/// surfaces then rather than inside the method.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<NotificationTaskSchedule> GetPageItems(CallContext cntx, NotificationTaskScheduleSet set, QueryExpresion qexpr, NotificationTaskSchedule prevlast);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long QueryEntityCount(CallContext cntx, NotificationTaskScheduleSet set, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<NotificationTaskSchedule> QueryDatabase(CallContext cntx, NotificationTaskScheduleSet set, QueryExpresion qexpr);

		/// <summary>
		/// maxRecords arrives as a JSON number; the contract itself sets no range on it.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<NotificationTaskSchedule> QueryDatabaseLimited(CallContext cntx, NotificationTaskScheduleSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long ConstraintQueryEntityCount(CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskScheduleSetConstraints constraints, QueryExpresion qexpr);

		/// <summary>
		/// Takes an array of constraint sets and returns an array of ConstraintsPtr, whereas
		/// ConstraintQueryEntityCount and ConstraintQuery take a single
		/// NotificationTaskScheduleSetConstraints.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskScheduleSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<NotificationTaskSchedule> ConstraintQuery(CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskScheduleSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<NotificationTaskSchedule> ConstraintQueryLimited(CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskScheduleSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// max and nextId are separate parameters from qexpr, sent as the JSON members "max" and
		/// "nextId".
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		NotificationTaskScheduleSetConstraintsColl QuerySetConstraints(CallContext cntx, NotificationTaskScheduleSet set, QueryExpresion qexpr, int max, string nextId);

		/// <summary>
		/// The three Materialize...Ref operations each take the whole entity, not its key, and
		/// return one object of another type: EventCalendar, MemberNotification or User.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		EventCalendar MaterializeEventCalendarRef(CallContext cntx, NotificationTaskSchedule entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		MemberNotification MaterializeMemberNotificationRef(CallContext cntx, NotificationTaskSchedule entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		User MaterializeUserRef(CallContext cntx, NotificationTaskSchedule entity);

		/// <summary>
		/// The key is two strings; a wrapped request looks like {"cntx": {...}, "_EventID": "...",
		/// "_NotificationID": "..."}, with the leading underscores kept because member names come
		/// from the parameter names.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		NotificationTaskSchedule LoadEntityByKey(CallContext cntx, string _EventID, string _NotificationID);

		/// <summary>
		/// excludedSets and futherDrillSets are arrays of EntitySetType and EntitySetRelation, sent
		/// under those exact parameter names.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		NotificationTaskSchedule LoadEntityGraphRecurs(CallContext cntx, string _EventID, string _NotificationID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		/// <summary>
		/// Takes the same two key parts as LoadEntityByKey but returns a List rather than a single
		/// entity.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		List<NotificationTaskSchedule> LoadEntityByNature(CallContext cntx, string _EventID, string _NotificationID);

		/// <summary>
		/// Neither token operation takes a NotificationTaskScheduleSet: this one receives only the
		/// context and a list of QToken, GetNextFilterOps the context, a QueryExpresion and the
		/// string tkstr.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}

	/// <summary>
	/// SOAP contract of NotificationTaskScheduleService2 (basicHttpBinding): the same operations.
	/// </summary>
	[ServiceContract]
	public interface INotificationTaskScheduleService2
	{
		/// <summary>
		/// No WebInvoke attribute is present, so none of the POST, JSON or wrapped settings above
		/// apply here and the binding's SOAP message format is used. Operation names still form the
		/// default SOAP actions and parameter names the element names, so renaming either breaks
		/// existing clients.
		/// </summary>
		[OperationContract]
		NotificationTaskScheduleSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// As in the REST contract, void here is still request-reply because IsOneWay is not set.
		/// </summary>
		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskSchedule[] entities);

		[OperationContract]
		ChangeOpResults<NotificationTaskScheduleUpdateResult> AddOrUpdateEntities(CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskSchedule[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskSchedule[] entities);

		[OperationContract]
		NotificationTaskSchedulePageBlock NextPageBlock(CallContext cntx, NotificationTaskScheduleSet set, QueryExpresion qexpr, NotificationTaskSchedule prevlast);

		[OperationContract]
		IEnumerable<NotificationTaskSchedule> GetPageItems(CallContext cntx, NotificationTaskScheduleSet set, QueryExpresion qexpr, NotificationTaskSchedule prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, NotificationTaskScheduleSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<NotificationTaskSchedule> QueryDatabase(CallContext cntx, NotificationTaskScheduleSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<NotificationTaskSchedule> QueryDatabaseLimited(CallContext cntx, NotificationTaskScheduleSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskScheduleSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskScheduleSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<NotificationTaskSchedule> ConstraintQuery(CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskScheduleSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<NotificationTaskSchedule> ConstraintQueryLimited(CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskScheduleSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		NotificationTaskScheduleSetConstraintsColl QuerySetConstraints(CallContext cntx, NotificationTaskScheduleSet set, QueryExpresion qexpr, int max, string nextId);

		[OperationContract]
		EventCalendar MaterializeEventCalendarRef(CallContext cntx, NotificationTaskSchedule entity);

		[OperationContract]
		MemberNotification MaterializeMemberNotificationRef(CallContext cntx, NotificationTaskSchedule entity);

		[OperationContract]
		User MaterializeUserRef(CallContext cntx, NotificationTaskSchedule entity);

		/// <summary>
		/// Under SOAP the two key parts become child elements named _EventID and _NotificationID
		/// inside the request wrapper for LoadEntityByKey.
		/// </summary>
		[OperationContract]
		NotificationTaskSchedule LoadEntityByKey(CallContext cntx, string _EventID, string _NotificationID);

		[OperationContract]
		NotificationTaskSchedule LoadEntityGraphRecurs(CallContext cntx, string _EventID, string _NotificationID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<NotificationTaskSchedule> LoadEntityByNature(CallContext cntx, string _EventID, string _NotificationID);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		/// <summary>
		/// Last operation of the SOAP contract; this list has to be kept in step with
		/// INotificationTaskScheduleService, since nothing in the types ties the two together.
		/// </summary>
		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
