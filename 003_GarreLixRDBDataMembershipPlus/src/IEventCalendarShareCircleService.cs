/*
 * Declares the REST and SOAP WCF contracts for EventCalendarShareCircle entities, with the same
 * operation signatures in both. These entities are identified by a two-part key, an int
 * _AssocTypeID followed by a string _EventID, and every key-based operation takes both in that
 * order. The other operations follow the query, paging, change and constraint patterns of the
 * EventCalendar contracts. Its two reference operations take a posted entity and return an
 * EventCalendar and a UserAssociationType. The interfaces share no code, so each change has to be
 * made in both.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// REST contract of EventCalendarShareCircleService (webHttpBinding): the public operations of EventCalendarShareCircleServiceImpl,
	/// each a POST with a wrapped JSON body.
	/// </summary>
	[ServiceContract]
	public interface IEventCalendarShareCircleService
	{
		/// <summary>
		/// All REST operations here POST a wrapped JSON body to a URL ending in the method name,
		/// since no UriTemplate is set; argument member names are the parameter names.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		EventCalendarShareCircleSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// Void yet request-reply, since IsOneWay is not set; the caller waits for completion or a
		/// fault.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void EnqueueNewOrUpdateEntities(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircle[] entities);

		/// <summary>
		/// Same arguments as the enqueue operation, returning a ChangeOpResults over
		/// EventCalendarShareCircleUpdateResult.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ChangeOpResults<EventCalendarShareCircleUpdateResult> AddOrUpdateEntities(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircle[] entities);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		OperationResults DeleteEntities(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircle[] entities);

		/// <summary>
		/// prevlast is posted as a full EventCalendarShareCircle; this operation and GetPageItems
		/// differ only in returning a page-block object or a plain sequence.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		EventCalendarShareCirclePageBlock NextPageBlock(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr, EventCalendarShareCircle prevlast);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<EventCalendarShareCircle> GetPageItems(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr, EventCalendarShareCircle prevlast);

		/// <summary>
		/// Returns the count as a long in a member named QueryEntityCountResult.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long QueryEntityCount(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<EventCalendarShareCircle> QueryDatabase(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr);

		/// <summary>
		/// QueryDatabaseLimited is QueryDatabase plus a trailing int maxRecords, sent as a JSON
		/// member of that name.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<EventCalendarShareCircle> QueryDatabaseLimited(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// Constraint variants add an EventCalendarShareCircleSetConstraints argument named
		/// constraints between set and qexpr.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long ConstraintQueryEntityCount(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircleSetConstraints constraints, QueryExpresion qexpr);

		/// <summary>
		/// Takes an array of constraint sets, cnstSets, and returns ConstraintsPtr entries instead
		/// of entities.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircleSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<EventCalendarShareCircle> ConstraintQuery(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircleSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<EventCalendarShareCircle> ConstraintQueryLimited(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircleSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// Reference operations post a whole EventCalendarShareCircle and return one object: an
		/// EventCalendar here, and a UserAssociationType in the next.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		EventCalendar MaterializeEventCalendarRef(CallContext cntx, EventCalendarShareCircle entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserAssociationType MaterializeUserAssociationTypeRef(CallContext cntx, EventCalendarShareCircle entity);

		/// <summary>
		/// Returns constraint collections rather than entities, taking an int max and a string
		/// nextId alongside set and qexpr.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		EventCalendarShareCircleSetConstraintsColl QuerySetConstraints(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr, int max, string nextId);

		/// <summary>
		/// Both key parts travel as separate JSON members, _AssocTypeID as a number and _EventID as
		/// a string, in this order in every key-based operation.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		EventCalendarShareCircle LoadEntityByKey(CallContext cntx, int _AssocTypeID, string _EventID);

		/// <summary>
		/// The two key parameters come first, then the exclusion and drill arrays; futherDrillSets
		/// is bound by this exact spelling.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		EventCalendarShareCircle LoadEntityGraphRecurs(CallContext cntx, int _AssocTypeID, string _EventID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		/// <summary>
		/// Takes the same composite key but returns a List rather than a single entity, so callers
		/// read a JSON array.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		List<EventCalendarShareCircle> LoadEntityByNature(CallContext cntx, int _AssocTypeID, string _EventID);

		/// <summary>
		/// Sorter options take only a List of QToken, posted as a JSON array, with no set or key.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		/// <summary>
		/// Filter options take the current qexpr and a string tkstr.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}

	/// <summary>
	/// SOAP contract of EventCalendarShareCircleService2 (basicHttpBinding): the same operations.
	/// </summary>
	[ServiceContract]
	public interface IEventCalendarShareCircleService2
	{
		/// <summary>
		/// This SOAP twin has no WebInvoke. Operation names come from the method names, so they
		/// must stay unique within this interface and match the REST contract to keep both
		/// equivalent.
		/// </summary>
		[OperationContract]
		EventCalendarShareCircleSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircle[] entities);

		[OperationContract]
		ChangeOpResults<EventCalendarShareCircleUpdateResult> AddOrUpdateEntities(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircle[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircle[] entities);

		[OperationContract]
		EventCalendarShareCirclePageBlock NextPageBlock(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr, EventCalendarShareCircle prevlast);

		[OperationContract]
		IEnumerable<EventCalendarShareCircle> GetPageItems(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr, EventCalendarShareCircle prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<EventCalendarShareCircle> QueryDatabase(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<EventCalendarShareCircle> QueryDatabaseLimited(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// Same constraint signatures as the REST contract; the constraints type is
		/// EventCalendarShareCircleSetConstraints, not the EventCalendar one.
		/// </summary>
		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircleSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircleSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<EventCalendarShareCircle> ConstraintQuery(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircleSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<EventCalendarShareCircle> ConstraintQueryLimited(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircleSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// Reference operations here match the REST ones, each posting a whole
		/// EventCalendarShareCircle.
		/// </summary>
		[OperationContract]
		EventCalendar MaterializeEventCalendarRef(CallContext cntx, EventCalendarShareCircle entity);

		[OperationContract]
		UserAssociationType MaterializeUserAssociationTypeRef(CallContext cntx, EventCalendarShareCircle entity);

		[OperationContract]
		EventCalendarShareCircleSetConstraintsColl QuerySetConstraints(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr, int max, string nextId);

		/// <summary>
		/// Composite key in the same order as the REST contract: int _AssocTypeID, then string
		/// _EventID.
		/// </summary>
		[OperationContract]
		EventCalendarShareCircle LoadEntityByKey(CallContext cntx, int _AssocTypeID, string _EventID);

		[OperationContract]
		EventCalendarShareCircle LoadEntityGraphRecurs(CallContext cntx, int _AssocTypeID, string _EventID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		/// <summary>
		/// Returns a List for the composite key, matching the REST LoadEntityByNature.
		/// </summary>
		[OperationContract]
		List<EventCalendarShareCircle> LoadEntityByNature(CallContext cntx, int _AssocTypeID, string _EventID);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
