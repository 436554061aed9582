/*
 * Declares two WCF service contracts over EventType entities: one is reached as JSON over POST and
 * one as SOAP, and both have matching method names and signatures. Every operation takes a
 * CallContext first. The remaining arguments name a set, pass entities or a QueryExpresion, or
 * give the int key of one EventType. Each operation is a separate request, and nothing in either
 * contract links calls or fixes their order. No UriTemplate, Name or Namespace is set, so URIs,
 * SOAP actions and message member names all come from the method and parameter names, and renaming
 * one changes what callers must send.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// REST contract of EventTypeService (webHttpBinding): the public operations of EventTypeServiceImpl,
	/// each a POST with a wrapped JSON body.
	/// </summary>
	[ServiceContract]
	public interface IEventTypeService
	{
		/// <summary>
		/// With the Wrapped body style the JSON request is a single object whose members are named
		/// after the parameters, here cntx and filter. The reply wraps the EventTypeSet in a member
		/// named after the operation with a Result suffix.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		EventTypeSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// IsOneWay is left at false, so the caller still waits for an empty reply and can receive
		/// a fault even though nothing is returned. AddOrUpdateEntities takes the same arguments
		/// and returns a result object.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void EnqueueNewOrUpdateEntities(CallContext cntx, EventTypeSet set, EventType[] entities);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ChangeOpResults<EventTypeUpdateResult> AddOrUpdateEntities(CallContext cntx, EventTypeSet set, EventType[] entities);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		OperationResults DeleteEntities(CallContext cntx, EventTypeSet set, EventType[] entities);

		/// <summary>
		/// NextPageBlock and GetPageItems take identical parameters and differ only in their return
		/// types. prevlast is a whole EventType serialized into the request body, not a key.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		EventTypePageBlock NextPageBlock(CallContext cntx, EventTypeSet set, QueryExpresion qexpr, EventType prevlast);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<EventType> GetPageItems(CallContext cntx, EventTypeSet set, QueryExpresion qexpr, EventType prevlast);

		/// <summary>
		/// The count comes back as a long rather than an int, so the JSON reply holds a number that
		/// is not limited to 32 bits.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long QueryEntityCount(CallContext cntx, EventTypeSet set, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<EventType> QueryDatabase(CallContext cntx, EventTypeSet set, QueryExpresion qexpr);

		/// <summary>
		/// maxRecords is one more named member of the request object; QueryDatabase takes the same
		/// parameters without it.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<EventType> QueryDatabaseLimited(CallContext cntx, EventTypeSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		EventCalendarSet MaterializeEventCalendars(CallContext cntx, EventType entity);

		/// <summary>
		/// Returns the calendars as a sequence, where MaterializeEventCalendars returns an
		/// EventCalendarSet. The serializer enumerates the sequence while it writes the reply.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<EventCalendar> MaterializeAllEventCalendars(CallContext cntx, EventType entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		EventType LoadEntityByKey(CallContext cntx, int _ID);

		/// <summary>
		/// excludedSets and futherDrillSets arrive as arrays of EntitySetType and EntitySetRelation
		/// values. Their JSON member names must be spelled exactly as in this signature.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		EventType LoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		/// <summary>
		/// Takes the same int key as LoadEntityByKey but returns a List of EventType instead of a
		/// single entity.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		List<EventType> LoadEntityByNature(CallContext cntx, int _ID);

		/// <summary>
		/// Unlike the query operations, this one takes no EventTypeSet, only the sorter tokens as a
		/// list of QToken.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}

	/// <summary>
	/// SOAP contract of EventTypeService2 (basicHttpBinding): the same operations.
	/// </summary>
	[ServiceContract]
	public interface IEventTypeService2
	{
		/// <summary>
		/// Without WebInvoke, each member here is a SOAP operation whose default action is built
		/// from the contract name IEventTypeService2 and the method name. Renaming either one
		/// changes the action that SOAP clients send.
		/// </summary>
		[OperationContract]
		EventTypeSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, EventTypeSet set, EventType[] entities);

		[OperationContract]
		ChangeOpResults<EventTypeUpdateResult> AddOrUpdateEntities(CallContext cntx, EventTypeSet set, EventType[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, EventTypeSet set, EventType[] entities);

		[OperationContract]
		EventTypePageBlock NextPageBlock(CallContext cntx, EventTypeSet set, QueryExpresion qexpr, EventType prevlast);

		[OperationContract]
		IEnumerable<EventType> GetPageItems(CallContext cntx, EventTypeSet set, QueryExpresion qexpr, EventType prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, EventTypeSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<EventType> QueryDatabase(CallContext cntx, EventTypeSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<EventType> QueryDatabaseLimited(CallContext cntx, EventTypeSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		EventCalendarSet MaterializeEventCalendars(CallContext cntx, EventType entity);

		[OperationContract]
		IEnumerable<EventCalendar> MaterializeAllEventCalendars(CallContext cntx, EventType entity);

		[OperationContract]
		EventType LoadEntityByKey(CallContext cntx, int _ID);

		/// <summary>
		/// The key comes first, then the two arrays, as in the JSON contract; in SOAP the parameter
		/// names become element names of the message.
		/// </summary>
		[OperationContract]
		EventType LoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<EventType> LoadEntityByNature(CallContext cntx, int _ID);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		/// <summary>
		/// This interface shares no base type with IEventTypeService, so an operation added to only
		/// one of them is exposed only through that contract.
		/// </summary>
		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
