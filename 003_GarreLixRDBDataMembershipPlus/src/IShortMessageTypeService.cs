/*
 * Declares the REST and SOAP contracts for ShortMessageType entities. Unlike the other contracts
 * here, the key _ID is an Int32, not a string. The operation set is smaller: it has no constraint
 * queries. Its only relation operations map a ShortMessageType to the ShortMessage set or
 * entities. Both interfaces keep identical signatures, so one class can implement both with shared
 * public methods. Int64 and Int32 are the same types as long and int, so these signatures match
 * the other contracts' conventions.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// REST contract of ShortMessageTypeService (webHttpBinding): the public operations of ShortMessageTypeServiceImpl,
	/// each a POST with a wrapped JSON body.
	/// </summary>
	[ServiceContract]
	public interface IShortMessageTypeService
	{
		/// <summary>
		/// No UriTemplate is given, so the URL segment is the method name. The wrapped style keys
		/// each JSON argument by parameter name and the result by the method name plus Result.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ShortMessageTypeSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// The void return does not make this operation one-way; the caller still waits for the
		/// reply and any fault.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void EnqueueNewOrUpdateEntities(CallContext cntx, ShortMessageTypeSet set, ShortMessageType[] entities);

		/// <summary>
		/// Three body parameters make the wrapped style necessary, since WCF allows only one body
		/// parameter under the bare style.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ChangeOpResults<ShortMessageTypeUpdateResult> AddOrUpdateEntities(CallContext cntx, ShortMessageTypeSet set, ShortMessageType[] entities);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		OperationResults DeleteEntities(CallContext cntx, ShortMessageTypeSet set, ShortMessageType[] entities);

		/// <summary>
		/// prevlast arrives as a full ShortMessageType object, and members the client omits take
		/// their default values.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ShortMessageTypePageBlock NextPageBlock(CallContext cntx, ShortMessageTypeSet set, QueryExpresion qexpr, ShortMessageType prevlast);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<ShortMessageType> GetPageItems(CallContext cntx, ShortMessageTypeSet set, QueryExpresion qexpr, ShortMessageType prevlast);

		/// <summary>
		/// Int64 is long, so the count is written as a JSON number.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		Int64 QueryEntityCount(CallContext cntx, ShortMessageTypeSet set, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<ShortMessageType> QueryDatabase(CallContext cntx, ShortMessageTypeSet set, QueryExpresion qexpr);

		/// <summary>
		/// maxRecords is an Int32 that the contract does not range-check, so zero or negative
		/// values pass through.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<ShortMessageType> QueryDatabaseLimited(CallContext cntx, ShortMessageTypeSet set, QueryExpresion qexpr, Int32 maxRecords);

		/// <summary>
		/// This is the only relation here. The first form returns a ShortMessageSet and the second
		/// returns the ShortMessage entities.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ShortMessageSet MaterializeShortMessages(CallContext cntx, ShortMessageType entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<ShortMessage> MaterializeAllShortMessages(CallContext cntx, ShortMessageType entity);

		/// <summary>
		/// The key is an Int32, so clients send _ID as a JSON number. In the other entity contracts
		/// here, the key is a string.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ShortMessageType LoadEntityByKey(CallContext cntx, Int32 _ID);

		/// <summary>
		/// futherDrillSets, spelled as it stands, is the JSON key clients must send.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ShortMessageType LoadEntityGraphRecurs(CallContext cntx, Int32 _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		/// <summary>
		/// This takes the same integer key as LoadEntityByKey but returns a List serialized as a
		/// JSON array.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		List<ShortMessageType> LoadEntityByNature(CallContext cntx, Int32 _ID);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		/// <summary>
		/// qexpr and tkstr are keyed by these parameter names in the wrapped body.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}

	/// <summary>
	/// SOAP contract of ShortMessageTypeService2 (basicHttpBinding): the same operations.
	/// </summary>
	[ServiceContract]
	public interface IShortMessageTypeService2
	{
		/// <summary>
		/// This SOAP counterpart has no WebInvoke. Its actions come from the default namespace, the
		/// contract name IShortMessageTypeService2 and the method names.
		/// </summary>
		[OperationContract]
		ShortMessageTypeSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, ShortMessageTypeSet set, ShortMessageType[] entities);

		[OperationContract]
		ChangeOpResults<ShortMessageTypeUpdateResult> AddOrUpdateEntities(CallContext cntx, ShortMessageTypeSet set, ShortMessageType[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, ShortMessageTypeSet set, ShortMessageType[] entities);

		[OperationContract]
		ShortMessageTypePageBlock NextPageBlock(CallContext cntx, ShortMessageTypeSet set, QueryExpresion qexpr, ShortMessageType prevlast);

		[OperationContract]
		IEnumerable<ShortMessageType> GetPageItems(CallContext cntx, ShortMessageTypeSet set, QueryExpresion qexpr, ShortMessageType prevlast);

		[OperationContract]
		Int64 QueryEntityCount(CallContext cntx, ShortMessageTypeSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<ShortMessageType> QueryDatabase(CallContext cntx, ShortMessageTypeSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<ShortMessageType> QueryDatabaseLimited(CallContext cntx, ShortMessageTypeSet set, QueryExpresion qexpr, Int32 maxRecords);

		[OperationContract]
		ShortMessageSet MaterializeShortMessages(CallContext cntx, ShortMessageType entity);

		[OperationContract]
		IEnumerable<ShortMessage> MaterializeAllShortMessages(CallContext cntx, ShortMessageType entity);

		/// <summary>
		/// The Int32 key is carried as an integer element named _ID in the SOAP body.
		/// </summary>
		[OperationContract]
		ShortMessageType LoadEntityByKey(CallContext cntx, Int32 _ID);

		[OperationContract]
		ShortMessageType LoadEntityGraphRecurs(CallContext cntx, Int32 _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<ShortMessageType> LoadEntityByNature(CallContext cntx, Int32 _ID);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		/// <summary>
		/// Renaming any parameter here changes the SOAP element names clients must produce.
		/// </summary>
		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
