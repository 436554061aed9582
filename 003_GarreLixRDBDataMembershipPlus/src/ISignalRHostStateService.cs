/*
 * Declares two WCF service contracts for SignalRHostState entities with matching operation lists:
 * the first puts every operation behind an HTTP POST that reads and writes JSON, and the second
 * exposes the same operations as plain SOAP operations. Every operation takes a CallContext first,
 * and most also take a SignalRHostStateSet, which only GetSetInfo returns. Single entities are
 * addressed by the string pair _HostName and _ApplicationID, and query operations take a
 * QueryExpresion. Because the two interfaces share names, order and signatures, one class can
 * implement both with a single method per operation.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// REST contract of SignalRHostStateService (webHttpBinding): the public operations of SignalRHostStateServiceImpl,
	/// each a POST with a wrapped JSON body.
	/// </summary>
	[ServiceContract]
	public interface ISignalRHostStateService
	{
		/// <summary>
		/// With no UriTemplate, WCF serves this operation at the endpoint address followed by the
		/// method name. The Wrapped body style makes the request a JSON object whose members are
		/// named cntx and filter, so renaming a method or a parameter changes what clients must
		/// send.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		SignalRHostStateSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// Returns void but is not marked one-way, so the exchange is still request and reply: the
		/// client waits for an empty response and sees any fault, yet gets no per-entity outcome,
		/// unlike AddOrUpdateEntities.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void EnqueueNewOrUpdateEntities(CallContext cntx, SignalRHostStateSet set, SignalRHostState[] entities);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ChangeOpResults<SignalRHostStateUpdateResult> AddOrUpdateEntities(CallContext cntx, SignalRHostStateSet set, SignalRHostState[] entities);

		/// <summary>
		/// Takes whole entities rather than key strings and answers with OperationResults, not the
		/// ChangeOpResults type of the add-or-update call.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		OperationResults DeleteEntities(CallContext cntx, SignalRHostStateSet set, SignalRHostState[] entities);

		/// <summary>
		/// Paging is driven by prevlast, the last entity of the previous page, rather than by a
		/// page number. GetPageItems takes the same four arguments but returns the items as a plain
		/// sequence instead of a SignalRHostStatePageBlock.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		SignalRHostStatePageBlock NextPageBlock(CallContext cntx, SignalRHostStateSet set, QueryExpresion qexpr, SignalRHostState prevlast);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<SignalRHostState> GetPageItems(CallContext cntx, SignalRHostStateSet set, QueryExpresion qexpr, SignalRHostState prevlast);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long QueryEntityCount(CallContext cntx, SignalRHostStateSet set, QueryExpresion qexpr);

		/// <summary>
		/// An IEnumerable result crosses the wire as a JSON array, so the client receives a filled
		/// collection rather than a deferred query.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<SignalRHostState> QueryDatabase(CallContext cntx, SignalRHostStateSet set, QueryExpresion qexpr);

		/// <summary>
		/// Same inputs as QueryDatabase plus an int maxRecords, while the count operations return
		/// long.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<SignalRHostState> QueryDatabaseLimited(CallContext cntx, SignalRHostStateSet set, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// The constraint variants insert a SignalRHostStateSetConstraints between set and qexpr.
		/// ConstraintsFindMatches takes an array of them and returns an array of ConstraintsPtr.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long ConstraintQueryEntityCount(CallContext cntx, SignalRHostStateSet set, SignalRHostStateSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, SignalRHostStateSet set, SignalRHostStateSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<SignalRHostState> ConstraintQuery(CallContext cntx, SignalRHostStateSet set, SignalRHostStateSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<SignalRHostState> ConstraintQueryLimited(CallContext cntx, SignalRHostStateSet set, SignalRHostStateSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// Continues from an int max and a string nextId, instead of the prevlast entity that the
		/// page operations use.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		SignalRHostStateSetConstraintsColl QuerySetConstraints(CallContext cntx, SignalRHostStateSet set, QueryExpresion qexpr, int max, string nextId);

		/// <summary>
		/// Takes the whole SignalRHostState, not its key strings, and returns a single
		/// Application_.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		Application_ MaterializeApplication_Ref(CallContext cntx, SignalRHostState entity);

		/// <summary>
		/// The key is _HostName then _ApplicationID, both strings, so swapped arguments still
		/// compile. In the JSON body these underscore-prefixed names are the member names clients
		/// must use.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		SignalRHostState LoadEntityByKey(CallContext cntx, string _HostName, string _ApplicationID);

		/// <summary>
		/// Adds an EntitySetType array named excludedSets and an EntitySetRelation array named
		/// futherDrillSets. Under the wrapped body style both names are wire names, so renaming
		/// either would break existing callers.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		SignalRHostState LoadEntityGraphRecurs(CallContext cntx, string _HostName, string _ApplicationID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		/// <summary>
		/// Takes the same key pair as LoadEntityByKey but returns a List, which can hold no
		/// entities, one or several.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		List<SignalRHostState> LoadEntityByNature(CallContext cntx, string _HostName, string _ApplicationID);

		/// <summary>
		/// The two token operations return TokenOptions and take no entity set. This one takes the
		/// sorter tokens so far, and GetNextFilterOps takes the current qexpr and a token string
		/// tkstr.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}

	/// <summary>
	/// SOAP contract of SignalRHostStateService2 (basicHttpBinding): the same operations.
	/// </summary>
	[ServiceContract]
	public interface ISignalRHostStateService2
	{
		/// <summary>
		/// Without WebInvoke these operations are addressed by SOAP action, which by default is
		/// built from the contract namespace, the interface name and the method name. Renaming
		/// ISignalRHostStateService2 or a method therefore changes the action clients send.
		/// </summary>
		[OperationContract]
		SignalRHostStateSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// Parameter names and order match the REST contract exactly; keeping them in step lets one
		/// implementing method serve both interfaces.
		/// </summary>
		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, SignalRHostStateSet set, SignalRHostState[] entities);

		[OperationContract]
		ChangeOpResults<SignalRHostStateUpdateResult> AddOrUpdateEntities(CallContext cntx, SignalRHostStateSet set, SignalRHostState[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, SignalRHostStateSet set, SignalRHostState[] entities);

		[OperationContract]
		SignalRHostStatePageBlock NextPageBlock(CallContext cntx, SignalRHostStateSet set, QueryExpresion qexpr, SignalRHostState prevlast);

		[OperationContract]
		IEnumerable<SignalRHostState> GetPageItems(CallContext cntx, SignalRHostStateSet set, QueryExpresion qexpr, SignalRHostState prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, SignalRHostStateSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<SignalRHostState> QueryDatabase(CallContext cntx, SignalRHostStateSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<SignalRHostState> QueryDatabaseLimited(CallContext cntx, SignalRHostStateSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, SignalRHostStateSet set, SignalRHostStateSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, SignalRHostStateSet set, SignalRHostStateSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<SignalRHostState> ConstraintQuery(CallContext cntx, SignalRHostStateSet set, SignalRHostStateSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<SignalRHostState> ConstraintQueryLimited(CallContext cntx, SignalRHostStateSet set, SignalRHostStateSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		SignalRHostStateSetConstraintsColl QuerySetConstraints(CallContext cntx, SignalRHostStateSet set, QueryExpresion qexpr, int max, string nextId);

		[OperationContract]
		Application_ MaterializeApplication_Ref(CallContext cntx, SignalRHostState entity);

		[OperationContract]
		SignalRHostState LoadEntityByKey(CallContext cntx, string _HostName, string _ApplicationID);

		/// <summary>
		/// Parameter names, including futherDrillSets, become element names inside the SOAP body
		/// wrapper here, just as they become JSON members in the REST contract.
		/// </summary>
		[OperationContract]
		SignalRHostState LoadEntityGraphRecurs(CallContext cntx, string _HostName, string _ApplicationID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<SignalRHostState> LoadEntityByNature(CallContext cntx, string _HostName, string _ApplicationID);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
