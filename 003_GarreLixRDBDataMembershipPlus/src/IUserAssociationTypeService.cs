/*
 * Declares two WCF service contracts for UserAssociationType entities with matching operation
 * lists, one reached as JSON POST requests and one as SOAP operations, so a client can make the
 * same calls either way. Every operation takes a CallContext first, then a UserAssociationTypeSet
 * and a QueryExpresion wherever the call works on a set or a query. The operations cover set
 * information, batch writes, paged and counted queries, loading the EventCalendarShareCircle and
 * UserAssociation items tied to one entity, lookup by the int key, and sorter and filter token
 * options. No state lives here; all behavior comes from whatever class implements these contracts.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// REST contract of UserAssociationTypeService (webHttpBinding): the public operations of UserAssociationTypeServiceImpl,
	/// each a POST with a wrapped JSON body.
	/// </summary>
	[ServiceContract]
	public interface IUserAssociationTypeService
	{
		/// <summary>
		/// With no UriTemplate set, WebInvoke routes this call to the endpoint address plus the
		/// method name. The wrapped body style makes the request a JSON object with one member per
		/// parameter, for example {"cntx": {...}, "filter": "..."}, and the reply an object with a
		/// single GetSetInfoResult member. Renaming a parameter here changes the JSON member name
		/// that clients must send.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserAssociationTypeSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// The return type is void, so a REST caller gets no entity data back. The
		/// OperationContract does not set IsOneWay, so the client still waits for the reply.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void EnqueueNewOrUpdateEntities(CallContext cntx, UserAssociationTypeSet set, UserAssociationType[] entities);

		/// <summary>
		/// This takes the same set and entities arguments as EnqueueNewOrUpdateEntities, but unlike
		/// that call it returns a ChangeOpResults of UserAssociationTypeUpdateResult.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ChangeOpResults<UserAssociationTypeUpdateResult> AddOrUpdateEntities(CallContext cntx, UserAssociationTypeSet set, UserAssociationType[] entities);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		OperationResults DeleteEntities(CallContext cntx, UserAssociationTypeSet set, UserAssociationType[] entities);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserAssociationTypePageBlock NextPageBlock(CallContext cntx, UserAssociationTypeSet set, QueryExpresion qexpr, UserAssociationType prevlast);

		/// <summary>
		/// An IEnumerable return is serialized as a JSON array, so the sequence is enumerated in
		/// full while the reply is written. A lazy sequence therefore runs after the method body
		/// has returned, and any exception it throws surfaces during serialization.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserAssociationType> GetPageItems(CallContext cntx, UserAssociationTypeSet set, QueryExpresion qexpr, UserAssociationType prevlast);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long QueryEntityCount(CallContext cntx, UserAssociationTypeSet set, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserAssociationType> QueryDatabase(CallContext cntx, UserAssociationTypeSet set, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserAssociationType> QueryDatabaseLimited(CallContext cntx, UserAssociationTypeSet set, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// The whole UserAssociationType is sent as entity. The reply is a single
		/// EventCalendarShareCircleSet, whereas MaterializeAllEventCalendarShareCircles returns the
		/// EventCalendarShareCircle items as a sequence.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		EventCalendarShareCircleSet MaterializeEventCalendarShareCircles(CallContext cntx, UserAssociationType entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<EventCalendarShareCircle> MaterializeAllEventCalendarShareCircles(CallContext cntx, UserAssociationType entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserAssociationSet MaterializeUserAssociations(CallContext cntx, UserAssociationType entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserAssociation> MaterializeAllUserAssociations(CallContext cntx, UserAssociationType entity);

		/// <summary>
		/// The key is an int, so the JSON member _ID must hold a value that can be read as an int;
		/// otherwise deserialization fails before the operation runs.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserAssociationType LoadEntityByKey(CallContext cntx, int _ID);

		/// <summary>
		/// excludedSets and futherDrillSets are EntitySetType and EntitySetRelation arrays sent
		/// with the key. Their spelling, typo included, is part of the wire contract, because the
		/// wrapped body names its members after the parameters.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserAssociationType LoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		List<UserAssociationType> LoadEntityByNature(CallContext cntx, int _ID);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}

	/// <summary>
	/// SOAP contract of UserAssociationTypeService2 (basicHttpBinding): the same operations.
	/// </summary>
	[ServiceContract]
	public interface IUserAssociationTypeService2
	{
		/// <summary>
		/// Without WebInvoke this operation is reached by SOAP messaging. Neither the
		/// ServiceContract nor the OperationContract sets a name, namespace or Action, so the SOAP
		/// action is built from the default namespace, the interface name
		/// IUserAssociationTypeService2 and the method name. Renaming the interface or the method
		/// changes what clients must send.
		/// </summary>
		[OperationContract]
		UserAssociationTypeSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, UserAssociationTypeSet set, UserAssociationType[] entities);

		[OperationContract]
		ChangeOpResults<UserAssociationTypeUpdateResult> AddOrUpdateEntities(CallContext cntx, UserAssociationTypeSet set, UserAssociationType[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, UserAssociationTypeSet set, UserAssociationType[] entities);

		[OperationContract]
		UserAssociationTypePageBlock NextPageBlock(CallContext cntx, UserAssociationTypeSet set, QueryExpresion qexpr, UserAssociationType prevlast);

		[OperationContract]
		IEnumerable<UserAssociationType> GetPageItems(CallContext cntx, UserAssociationTypeSet set, QueryExpresion qexpr, UserAssociationType prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, UserAssociationTypeSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserAssociationType> QueryDatabase(CallContext cntx, UserAssociationTypeSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserAssociationType> QueryDatabaseLimited(CallContext cntx, UserAssociationTypeSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		EventCalendarShareCircleSet MaterializeEventCalendarShareCircles(CallContext cntx, UserAssociationType entity);

		[OperationContract]
		IEnumerable<EventCalendarShareCircle> MaterializeAllEventCalendarShareCircles(CallContext cntx, UserAssociationType entity);

		[OperationContract]
		UserAssociationSet MaterializeUserAssociations(CallContext cntx, UserAssociationType entity);

		[OperationContract]
		IEnumerable<UserAssociation> MaterializeAllUserAssociations(CallContext cntx, UserAssociationType entity);

		[OperationContract]
		UserAssociationType LoadEntityByKey(CallContext cntx, int _ID);

		[OperationContract]
		UserAssociationType LoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<UserAssociationType> LoadEntityByNature(CallContext cntx, int _ID);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		/// <summary>
		/// tkstr is a plain string sent next to the QueryExpresion. This contract places no format
		/// on it; the format is set by the implementation.
		/// </summary>
		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
