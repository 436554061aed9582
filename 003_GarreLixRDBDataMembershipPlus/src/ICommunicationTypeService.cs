/*
 * Declares two WCF service contracts for CommunicationType entities with matching operation
 * signatures. The first exposes each operation as a JSON POST endpoint, and the second as a
 * default SOAP operation. Every operation takes a CallContext first, followed by either a set
 * descriptor with entities or a query expression, or a key. Entities are keyed here by a single
 * int. The two interfaces share no code, so an operation added, removed or changed in one must be
 * mirrored in the other for REST and SOAP callers to see the same service.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// REST contract of CommunicationTypeService (webHttpBinding): the public operations of CommunicationTypeServiceImpl,
	/// each a POST with a wrapped JSON body.
	/// </summary>
	[ServiceContract]
	public interface ICommunicationTypeService
	{
		/// <summary>
		/// No UriTemplate is set, so WCF uses the method name as the URL segment: this is a POST to
		/// the endpoint address plus /GetSetInfo, and renaming the method changes the URL. Wrapped
		/// style puts each argument in a JSON member named after its parameter, here cntx and
		/// filter, and puts the result in a member named GetSetInfoResult.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		CommunicationTypeSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// This operation is not marked IsOneWay, so despite returning void the call is
		/// request-reply: the client waits for the service method to return and receives any fault
		/// it raises.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void EnqueueNewOrUpdateEntities(CallContext cntx, CommunicationTypeSet set, CommunicationType[] entities);

		/// <summary>
		/// Takes the same arguments as EnqueueNewOrUpdateEntities, but the caller gets back a
		/// ChangeOpResults over CommunicationTypeUpdateResult instead of nothing.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ChangeOpResults<CommunicationTypeUpdateResult> AddOrUpdateEntities(CallContext cntx, CommunicationTypeSet set, CommunicationType[] entities);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		OperationResults DeleteEntities(CallContext cntx, CommunicationTypeSet set, CommunicationType[] entities);

		/// <summary>
		/// NextPageBlock and GetPageItems take identical arguments, including a whole
		/// CommunicationType as prevlast. They differ only in what they return: a
		/// CommunicationTypePageBlock or a plain sequence of entities.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		CommunicationTypePageBlock NextPageBlock(CallContext cntx, CommunicationTypeSet set, QueryExpresion qexpr, CommunicationType prevlast);

		/// <summary>
		/// An IEnumerable result is written as a JSON array when the reply is serialized, after the
		/// method has returned. If the implementation returns a deferred sequence, it is enumerated
		/// at that point, and any exception it throws surfaces there.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<CommunicationType> GetPageItems(CallContext cntx, CommunicationTypeSet set, QueryExpresion qexpr, CommunicationType prevlast);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long QueryEntityCount(CallContext cntx, CommunicationTypeSet set, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<CommunicationType> QueryDatabase(CallContext cntx, CommunicationTypeSet set, QueryExpresion qexpr);

		/// <summary>
		/// Differs from QueryDatabase only by the trailing int maxRecords, which is sent as a JSON
		/// member of that name.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<CommunicationType> QueryDatabaseLimited(CallContext cntx, CommunicationTypeSet set, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// Both Materialize operations take a whole CommunicationType in the body; this one returns
		/// a CommunicationSet, and the next returns a sequence of Communication objects.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		CommunicationSet MaterializeCommunications(CallContext cntx, CommunicationType entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<Communication> MaterializeAllCommunications(CallContext cntx, CommunicationType entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		CommunicationType LoadEntityByKey(CallContext cntx, int _ID);

		/// <summary>
		/// Parameter names are part of the wire contract in Wrapped style, so JSON clients must
		/// send futherDrillSets with this exact spelling, and renaming it breaks them.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		CommunicationType LoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		List<CommunicationType> LoadEntityByNature(CallContext cntx, int _ID);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}

	/// <summary>
	/// SOAP contract of CommunicationTypeService2 (basicHttpBinding): the same operations.
	/// </summary>
	[ServiceContract]
	public interface ICommunicationTypeService2
	{
		/// <summary>
		/// No WebInvoke is used here, so these are plain SOAP operations whose action names derive
		/// from the contract and method names under the default namespace. Renaming a method or
		/// parameter changes the messages SOAP clients must send.
		/// </summary>
		[OperationContract]
		CommunicationTypeSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, CommunicationTypeSet set, CommunicationType[] entities);

		[OperationContract]
		ChangeOpResults<CommunicationTypeUpdateResult> AddOrUpdateEntities(CallContext cntx, CommunicationTypeSet set, CommunicationType[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, CommunicationTypeSet set, CommunicationType[] entities);

		[OperationContract]
		CommunicationTypePageBlock NextPageBlock(CallContext cntx, CommunicationTypeSet set, QueryExpresion qexpr, CommunicationType prevlast);

		[OperationContract]
		IEnumerable<CommunicationType> GetPageItems(CallContext cntx, CommunicationTypeSet set, QueryExpresion qexpr, CommunicationType prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, CommunicationTypeSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<CommunicationType> QueryDatabase(CallContext cntx, CommunicationTypeSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<CommunicationType> QueryDatabaseLimited(CallContext cntx, CommunicationTypeSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		CommunicationSet MaterializeCommunications(CallContext cntx, CommunicationType entity);

		[OperationContract]
		IEnumerable<Communication> MaterializeAllCommunications(CallContext cntx, CommunicationType entity);

		[OperationContract]
		CommunicationType LoadEntityByKey(CallContext cntx, int _ID);

		[OperationContract]
		CommunicationType LoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<CommunicationType> LoadEntityByNature(CallContext cntx, int _ID);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
