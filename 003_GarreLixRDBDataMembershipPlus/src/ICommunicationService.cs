/*
 * Communication's REST and SOAP contracts carry the same operations, with each parameter list
 * repeated in both, so a change to one must be mirrored in the other. Besides the plain query,
 * paging and write operations, they add constraint-based queries that take
 * CommunicationSetConstraints next to the query expression. They also offer three single-entity
 * materializations that each take a Communication, a paged listing of set constraints, and reading
 * and updating of a comment string by ID.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// REST contract of CommunicationService (webHttpBinding): the public operations of CommunicationServiceImpl,
	/// each a POST with a wrapped JSON body.
	/// </summary>
	[ServiceContract]
	public interface ICommunicationService
	{
		/// <summary>
		/// As in the other REST contracts, the wrapped JSON body names its members after the
		/// parameters, so cntx and filter are wire names.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		CommunicationSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// This returns nothing; callers that need per-entity outcomes use AddOrUpdateEntities.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void EnqueueNewOrUpdateEntities(CallContext cntx, CommunicationSet set, Communication[] entities);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ChangeOpResults<CommunicationUpdateResult> AddOrUpdateEntities(CallContext cntx, CommunicationSet set, Communication[] entities);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		OperationResults DeleteEntities(CallContext cntx, CommunicationSet set, Communication[] entities);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		CommunicationPageBlock NextPageBlock(CallContext cntx, CommunicationSet set, QueryExpresion qexpr, Communication prevlast);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<Communication> GetPageItems(CallContext cntx, CommunicationSet set, QueryExpresion qexpr, Communication prevlast);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long QueryEntityCount(CallContext cntx, CommunicationSet set, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<Communication> QueryDatabase(CallContext cntx, CommunicationSet set, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<Communication> QueryDatabaseLimited(CallContext cntx, CommunicationSet set, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// The count is narrowed by one constraints object plus qexpr and comes back as a JSON
		/// number.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long ConstraintQueryEntityCount(CallContext cntx, CommunicationSet set, CommunicationSetConstraints constraints, QueryExpresion qexpr);

		/// <summary>
		/// Unlike the other constraint operations, this one takes an array of constraint sets and
		/// answers with ConstraintsPtr values rather than entities.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, CommunicationSet set, CommunicationSetConstraints[] cnstSets, QueryExpresion qexpr);

		/// <summary>
		/// This returns Communication records under a single constraints object and the query
		/// expression.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<Communication> ConstraintQuery(CallContext cntx, CommunicationSet set, CommunicationSetConstraints constraints, QueryExpresion qexpr);

		/// <summary>
		/// ConstraintQueryLimited adds maxRecords to ConstraintQuery, just as QueryDatabaseLimited
		/// does to QueryDatabase.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<Communication> ConstraintQueryLimited(CallContext cntx, CommunicationSet set, CommunicationSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// Each _Ref operation posts a whole Communication and returns one related entity rather
		/// than a set, so the reply holds a single object.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		Application_ MaterializeApplication_Ref(CallContext cntx, Communication entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		CommunicationType MaterializeCommunicationTypeRef(CallContext cntx, Communication entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		User MaterializeUserRef(CallContext cntx, Communication entity);

		/// <summary>
		/// max is an int and nextId a string; both shape the listing and both are wire names in the
		/// JSON body.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		CommunicationSetConstraintsColl QuerySetConstraints(CallContext cntx, CommunicationSet set, QueryExpresion qexpr, int max, string nextId);

		/// <summary>
		/// Keys are strings in this contract.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		Communication LoadEntityByKey(CallContext cntx, string _ID);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		Communication LoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		/// <summary>
		/// Unlike the Application_ contract, the nature lookup here takes _ID, not _Name.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		List<Communication> LoadEntityByNature(CallContext cntx, string _ID);

		/// <summary>
		/// The comment comes back as a bare string, wrapped as {"LoadEntityCommentResult": "..."}.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		string LoadEntityComment(CallContext cntx, string _ID);

		/// <summary>
		/// IsOneWay is unset, so the caller waits for an empty reply, and a fault can still reach
		/// it.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void UpdateEntityComment(CallContext cntx, string _ID, string data);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}

	/// <summary>
	/// SOAP contract of CommunicationService2 (basicHttpBinding): the same operations.
	/// </summary>
	[ServiceContract]
	public interface ICommunicationService2
	{
		/// <summary>
		/// Without WebInvoke, the default SOAP action built from namespace, interface and method
		/// names applies, so renaming ICommunicationService2 or a method changes it.
		/// </summary>
		[OperationContract]
		CommunicationSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, CommunicationSet set, Communication[] entities);

		[OperationContract]
		ChangeOpResults<CommunicationUpdateResult> AddOrUpdateEntities(CallContext cntx, CommunicationSet set, Communication[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, CommunicationSet set, Communication[] entities);

		[OperationContract]
		CommunicationPageBlock NextPageBlock(CallContext cntx, CommunicationSet set, QueryExpresion qexpr, Communication prevlast);

		[OperationContract]
		IEnumerable<Communication> GetPageItems(CallContext cntx, CommunicationSet set, QueryExpresion qexpr, Communication prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, CommunicationSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<Communication> QueryDatabase(CallContext cntx, CommunicationSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<Communication> QueryDatabaseLimited(CallContext cntx, CommunicationSet set, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// The constraint operations keep the same parameter order as their REST counterparts.
		/// </summary>
		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, CommunicationSet set, CommunicationSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, CommunicationSet set, CommunicationSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<Communication> ConstraintQuery(CallContext cntx, CommunicationSet set, CommunicationSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<Communication> ConstraintQueryLimited(CallContext cntx, CommunicationSet set, CommunicationSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// The three _Ref lookups return Application_, CommunicationType and User respectively, as
		/// in the REST contract.
		/// </summary>
		[OperationContract]
		Application_ MaterializeApplication_Ref(CallContext cntx, Communication entity);

		[OperationContract]
		CommunicationType MaterializeCommunicationTypeRef(CallContext cntx, Communication entity);

		[OperationContract]
		User MaterializeUserRef(CallContext cntx, Communication entity);

		[OperationContract]
		CommunicationSetConstraintsColl QuerySetConstraints(CallContext cntx, CommunicationSet set, QueryExpresion qexpr, int max, string nextId);

		[OperationContract]
		Communication LoadEntityByKey(CallContext cntx, string _ID);

		[OperationContract]
		Communication LoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<Communication> LoadEntityByNature(CallContext cntx, string _ID);

		/// <summary>
		/// The comment read and write operations are exposed here too, with the same string
		/// parameters.
		/// </summary>
		[OperationContract]
		string LoadEntityComment(CallContext cntx, string _ID);

		[OperationContract]
		void UpdateEntityComment(CallContext cntx, string _ID, string data);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
