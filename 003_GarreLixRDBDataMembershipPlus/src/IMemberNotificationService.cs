/*
 * Declares the JSON and SOAP WCF contracts for MemberNotification entities, each keyed by a single
 * string _ID. Besides query, change and paging operations, both contracts offer constraint queries
 * and a constraint listing driven by max and nextId. They also offer materializers for the related
 * Application_, MemberNotificationType, User and NotificationTaskSchedule records. Separate
 * operations read the notice message and the notice data as strings and update the data by _ID.
 * Each request carries its own CallContext and nothing orders the calls. Method and parameter
 * names are the wire names on both endpoints, because no Name, Namespace or UriTemplate overrides
 * them.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// REST contract of MemberNotificationService (webHttpBinding): the public operations of MemberNotificationServiceImpl,
	/// each a POST with a wrapped JSON body.
	/// </summary>
	[ServiceContract]
	public interface IMemberNotificationService
	{
		/// <summary>
		/// The JSON request is one object with the members cntx and filter. The reply wraps the
		/// MemberNotificationSet in a member named after the operation with a Result suffix.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		MemberNotificationSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// Returns void but is not one-way, so the caller waits for the empty reply and sees any
		/// fault. AddOrUpdateEntities takes the same arguments and returns a ChangeOpResults.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void EnqueueNewOrUpdateEntities(CallContext cntx, MemberNotificationSet set, MemberNotification[] entities);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ChangeOpResults<MemberNotificationUpdateResult> AddOrUpdateEntities(CallContext cntx, MemberNotificationSet set, MemberNotification[] entities);

		/// <summary>
		/// Takes whole MemberNotification entities, not keys, and returns an OperationResults
		/// object.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		OperationResults DeleteEntities(CallContext cntx, MemberNotificationSet set, MemberNotification[] entities);

		/// <summary>
		/// prevlast is a whole MemberNotification serialized into the body. GetPageItems below
		/// takes identical arguments and returns a plain sequence rather than a
		/// MemberNotificationPageBlock.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		MemberNotificationPageBlock NextPageBlock(CallContext cntx, MemberNotificationSet set, QueryExpresion qexpr, MemberNotification prevlast);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<MemberNotification> GetPageItems(CallContext cntx, MemberNotificationSet set, QueryExpresion qexpr, MemberNotification prevlast);

		/// <summary>
		/// The count is a long. The constraint form below returns the same type and adds a
		/// MemberNotificationSetConstraints argument.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long QueryEntityCount(CallContext cntx, MemberNotificationSet set, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<MemberNotification> QueryDatabase(CallContext cntx, MemberNotificationSet set, QueryExpresion qexpr);

		/// <summary>
		/// maxRecords is an int member of the request object and comes after qexpr.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<MemberNotification> QueryDatabaseLimited(CallContext cntx, MemberNotificationSet set, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// The constraint argument sits between set and qexpr; in the wrapped JSON body it binds by
		/// its name, constraints.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long ConstraintQueryEntityCount(CallContext cntx, MemberNotificationSet set, MemberNotificationSetConstraints constraints, QueryExpresion qexpr);

		/// <summary>
		/// Takes an array of MemberNotificationSetConstraints as cnstSets and returns an array of
		/// ConstraintsPtr.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, MemberNotificationSet set, MemberNotificationSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<MemberNotification> ConstraintQuery(CallContext cntx, MemberNotificationSet set, MemberNotificationSetConstraints constraints, QueryExpresion qexpr);

		/// <summary>
		/// Adds maxRecords after qexpr, in the same position as in QueryDatabaseLimited.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<MemberNotification> ConstraintQueryLimited(CallContext cntx, MemberNotificationSet set, MemberNotificationSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// max is an int and nextId a string, both plain members of the request object. The reply
		/// is a single MemberNotificationSetConstraintsColl rather than a sequence.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		MemberNotificationSetConstraintsColl QuerySetConstraints(CallContext cntx, MemberNotificationSet set, QueryExpresion qexpr, int max, string nextId);

		/// <summary>
		/// Each of the three Ref operations takes a whole MemberNotification and returns one
		/// related entity: an Application_, a MemberNotificationType or a User.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		Application_ MaterializeApplication_Ref(CallContext cntx, MemberNotification entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		MemberNotificationType MaterializeMemberNotificationTypeRef(CallContext cntx, MemberNotification entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		User MaterializeUserRef(CallContext cntx, MemberNotification entity);

		/// <summary>
		/// Returns the schedules as a NotificationTaskScheduleSet. The All variant below returns
		/// them as a sequence, which the serializer enumerates while writing the reply.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		NotificationTaskScheduleSet MaterializeNotificationTaskSchedules(CallContext cntx, MemberNotification entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<NotificationTaskSchedule> MaterializeAllNotificationTaskSchedules(CallContext cntx, MemberNotification entity);

		/// <summary>
		/// The key is a string _ID, whereas MemberNotificationType and EventType use an int.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		MemberNotification LoadEntityByKey(CallContext cntx, string _ID);

		/// <summary>
		/// Takes the string _ID, then the EntitySetType and EntitySetRelation arrays.
		/// futherDrillSets keeps that spelling as its wire name.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		MemberNotification LoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		/// <summary>
		/// Takes the same string key as LoadEntityByKey but returns a List of MemberNotification.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		List<MemberNotification> LoadEntityByNature(CallContext cntx, string _ID);

		/// <summary>
		/// LoadEntityNoticeMsg and LoadEntityNoticeData each return a bare string for the given _ID
		/// rather than a MemberNotification.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		string LoadEntityNoticeMsg(CallContext cntx, string _ID);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		string LoadEntityNoticeData(CallContext cntx, string _ID);

		/// <summary>
		/// data is sent as a string member next to _ID, and nothing is returned. With IsOneWay left
		/// false, the caller still waits for the empty reply and sees any fault.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void UpdateEntityNoticeData(CallContext cntx, string _ID, string data);

		/// <summary>
		/// Takes only a list of QToken; no MemberNotificationSet is passed.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		/// <summary>
		/// tkstr is a string sent with the current QueryExpresion, and no set is passed.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}

	/// <summary>
	/// SOAP contract of MemberNotificationService2 (basicHttpBinding): the same operations.
	/// </summary>
	[ServiceContract]
	public interface IMemberNotificationService2
	{
		/// <summary>
		/// Without WebInvoke these are SOAP operations, and each default action is built from the
		/// contract name IMemberNotificationService2 and the method name.
		/// </summary>
		[OperationContract]
		MemberNotificationSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, MemberNotificationSet set, MemberNotification[] entities);

		[OperationContract]
		ChangeOpResults<MemberNotificationUpdateResult> AddOrUpdateEntities(CallContext cntx, MemberNotificationSet set, MemberNotification[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, MemberNotificationSet set, MemberNotification[] entities);

		[OperationContract]
		MemberNotificationPageBlock NextPageBlock(CallContext cntx, MemberNotificationSet set, QueryExpresion qexpr, MemberNotification prevlast);

		[OperationContract]
		IEnumerable<MemberNotification> GetPageItems(CallContext cntx, MemberNotificationSet set, QueryExpresion qexpr, MemberNotification prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, MemberNotificationSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<MemberNotification> QueryDatabase(CallContext cntx, MemberNotificationSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<MemberNotification> QueryDatabaseLimited(CallContext cntx, MemberNotificationSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, MemberNotificationSet set, MemberNotificationSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, MemberNotificationSet set, MemberNotificationSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<MemberNotification> ConstraintQuery(CallContext cntx, MemberNotificationSet set, MemberNotificationSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<MemberNotification> ConstraintQueryLimited(CallContext cntx, MemberNotificationSet set, MemberNotificationSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// max and nextId become separate elements of the SOAP message, in the same order as the
		/// JSON contract.
		/// </summary>
		[OperationContract]
		MemberNotificationSetConstraintsColl QuerySetConstraints(CallContext cntx, MemberNotificationSet set, QueryExpresion qexpr, int max, string nextId);

		[OperationContract]
		Application_ MaterializeApplication_Ref(CallContext cntx, MemberNotification entity);

		[OperationContract]
		MemberNotificationType MaterializeMemberNotificationTypeRef(CallContext cntx, MemberNotification entity);

		[OperationContract]
		User MaterializeUserRef(CallContext cntx, MemberNotification entity);

		[OperationContract]
		NotificationTaskScheduleSet MaterializeNotificationTaskSchedules(CallContext cntx, MemberNotification entity);

		[OperationContract]
		IEnumerable<NotificationTaskSchedule> MaterializeAllNotificationTaskSchedules(CallContext cntx, MemberNotification entity);

		[OperationContract]
		MemberNotification LoadEntityByKey(CallContext cntx, string _ID);

		[OperationContract]
		MemberNotification LoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<MemberNotification> LoadEntityByNature(CallContext cntx, string _ID);

		/// <summary>
		/// The notice read and update operations appear here too, with identical parameters.
		/// </summary>
		[OperationContract]
		string LoadEntityNoticeMsg(CallContext cntx, string _ID);

		[OperationContract]
		string LoadEntityNoticeData(CallContext cntx, string _ID);

		[OperationContract]
		void UpdateEntityNoticeData(CallContext cntx, string _ID, string data);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		/// <summary>
		/// This interface shares no base type with IMemberNotificationService, so changes to one
		/// signature must be copied by hand for both endpoints to match.
		/// </summary>
		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
