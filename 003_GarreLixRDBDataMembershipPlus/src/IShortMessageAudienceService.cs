/*
 * Declares two WCF service contracts with one shared operation set for ShortMessageAudience
 * entities, whose key is the pair of strings _MsgID and _UserID. The first contract is reached as
 * JSON over HTTP POST and the second through plain SOAP. Every operation takes a CallContext
 * first, then the set, query expression, constraints or entities it acts on. Both interfaces
 * declare identical names and signatures, so a C# class implementing both can satisfy each pair
 * with one public method. Changing a signature in only one of them would force a separate
 * implementation. Neither contract sets a namespace, so both use the WCF default.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// REST contract of ShortMessageAudienceService (webHttpBinding): the public operations of ShortMessageAudienceServiceImpl,
	/// each a POST with a wrapped JSON body.
	/// </summary>
	[ServiceContract]
	public interface IShortMessageAudienceService
	{
		/// <summary>
		/// No UriTemplate is given, so WCF routes this operation to the endpoint address followed
		/// by the method name. Renaming GetSetInfo therefore changes the URL that clients post to.
		/// The wrapped body style puts the arguments in one JSON object keyed by parameter name
		/// (cntx, filter). It also returns the result under a GetSetInfoResult property.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ShortMessageAudienceSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// IsOneWay keeps its default of false. Although the method returns void, the caller still
		/// waits for the reply and receives any fault the service raises.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void EnqueueNewOrUpdateEntities(CallContext cntx, ShortMessageAudienceSet set, ShortMessageAudience[] entities);

		/// <summary>
		/// The wrapped style is needed here. WCF rejects a WebInvoke operation that has more than
		/// one body parameter under the bare style, and this one has three. Renaming set or
		/// entities in the signature renames the JSON keys that clients must send.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ChangeOpResults<ShortMessageAudienceUpdateResult> AddOrUpdateEntities(CallContext cntx, ShortMessageAudienceSet set, ShortMessageAudience[] entities);

		/// <summary>
		/// entities arrives from a JSON array. An empty array reaches the implementation as an
		/// empty array, while an omitted or null entities property arrives as null.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		OperationResults DeleteEntities(CallContext cntx, ShortMessageAudienceSet set, ShortMessageAudience[] entities);

		/// <summary>
		/// prevlast is sent as a full ShortMessageAudience data contract object, not as a key. Any
		/// member the client leaves out arrives with its default value.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ShortMessageAudiencePageBlock NextPageBlock(CallContext cntx, ShortMessageAudienceSet set, QueryExpresion qexpr, ShortMessageAudience prevlast);

		/// <summary>
		/// This takes the same four parameters as NextPageBlock but returns entities. If the
		/// implementation returns a deferred sequence, WCF enumerates it only while writing the
		/// response, after the method has returned. Any exception raised during that enumeration
		/// therefore surfaces in serialization, not inside the method.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<ShortMessageAudience> GetPageItems(CallContext cntx, ShortMessageAudienceSet set, QueryExpresion qexpr, ShortMessageAudience prevlast);

		/// <summary>
		/// The count is a 64-bit long and is written to JSON as a plain number under
		/// QueryEntityCountResult.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long QueryEntityCount(CallContext cntx, ShortMessageAudienceSet set, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<ShortMessageAudience> QueryDatabase(CallContext cntx, ShortMessageAudienceSet set, QueryExpresion qexpr);

		/// <summary>
		/// maxRecords is a plain int. The contract does not range-check it, so a zero or negative
		/// value reaches the implementation unchanged.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<ShortMessageAudience> QueryDatabaseLimited(CallContext cntx, ShortMessageAudienceSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long ConstraintQueryEntityCount(CallContext cntx, ShortMessageAudienceSet set, ShortMessageAudienceSetConstraints constraints, QueryExpresion qexpr);

		/// <summary>
		/// cnstSets is an array of constraint sets, while the other constraint operations take a
		/// single one. The reply is an array of ConstraintsPtr values, not entities or a count.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, ShortMessageAudienceSet set, ShortMessageAudienceSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<ShortMessageAudience> ConstraintQuery(CallContext cntx, ShortMessageAudienceSet set, ShortMessageAudienceSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<ShortMessageAudience> ConstraintQueryLimited(CallContext cntx, ShortMessageAudienceSet set, ShortMessageAudienceSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// max and nextId are primitives, so they travel as a JSON number and a JSON string (or
		/// null) under exactly those keys.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ShortMessageAudienceSetConstraintsColl QuerySetConstraints(CallContext cntx, ShortMessageAudienceSet set, QueryExpresion qexpr, int max, string nextId);

		/// <summary>
		/// This Materialize operation and the next one each receive a whole ShortMessageAudience,
		/// not its key values. Each returns one object of a different entity type.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ShortMessage MaterializeShortMessageRef(CallContext cntx, ShortMessageAudience entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		User MaterializeUserRef(CallContext cntx, ShortMessageAudience entity);

		/// <summary>
		/// The composite key is two separate string parameters. In the JSON body they are keyed
		/// _MsgID and _UserID, leading underscores included.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ShortMessageAudience LoadEntityByKey(CallContext cntx, string _MsgID, string _UserID);

		/// <summary>
		/// The parameter name futherDrillSets, spelled as it stands, is the JSON key clients must
		/// send. Renaming it alters the wire contract even though C# callers would compile
		/// unchanged.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ShortMessageAudience LoadEntityGraphRecurs(CallContext cntx, string _MsgID, string _UserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		/// <summary>
		/// This takes the same two key strings as LoadEntityByKey but returns a List, serialized as
		/// a JSON array.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		List<ShortMessageAudience> LoadEntityByNature(CallContext cntx, string _MsgID, string _UserID);

		/// <summary>
		/// sorters is deserialized from a JSON array into a List&lt;QToken&gt;. An omitted property
		/// yields null rather than an empty list.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}

	/// <summary>
	/// SOAP contract of ShortMessageAudienceService2 (basicHttpBinding): the same operations.
	/// </summary>
	[ServiceContract]
	public interface IShortMessageAudienceService2
	{
		/// <summary>
		/// Without WebInvoke, these operations use the SOAP envelope of the binding. Each action is
		/// built from the default namespace, the contract name IShortMessageAudienceService2 and
		/// the method name. Renaming the interface or a method changes the actions that clients
		/// must send.
		/// </summary>
		[OperationContract]
		ShortMessageAudienceSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// As in the REST contract, this void operation is request-reply, not one-way, so faults
		/// still reach the caller.
		/// </summary>
		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, ShortMessageAudienceSet set, ShortMessageAudience[] entities);

		[OperationContract]
		ChangeOpResults<ShortMessageAudienceUpdateResult> AddOrUpdateEntities(CallContext cntx, ShortMessageAudienceSet set, ShortMessageAudience[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, ShortMessageAudienceSet set, ShortMessageAudience[] entities);

		[OperationContract]
		ShortMessageAudiencePageBlock NextPageBlock(CallContext cntx, ShortMessageAudienceSet set, QueryExpresion qexpr, ShortMessageAudience prevlast);

		[OperationContract]
		IEnumerable<ShortMessageAudience> GetPageItems(CallContext cntx, ShortMessageAudienceSet set, QueryExpresion qexpr, ShortMessageAudience prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, ShortMessageAudienceSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<ShortMessageAudience> QueryDatabase(CallContext cntx, ShortMessageAudienceSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<ShortMessageAudience> QueryDatabaseLimited(CallContext cntx, ShortMessageAudienceSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, ShortMessageAudienceSet set, ShortMessageAudienceSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, ShortMessageAudienceSet set, ShortMessageAudienceSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<ShortMessageAudience> ConstraintQuery(CallContext cntx, ShortMessageAudienceSet set, ShortMessageAudienceSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<ShortMessageAudience> ConstraintQueryLimited(CallContext cntx, ShortMessageAudienceSet set, ShortMessageAudienceSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		ShortMessageAudienceSetConstraintsColl QuerySetConstraints(CallContext cntx, ShortMessageAudienceSet set, QueryExpresion qexpr, int max, string nextId);

		[OperationContract]
		ShortMessage MaterializeShortMessageRef(CallContext cntx, ShortMessageAudience entity);

		[OperationContract]
		User MaterializeUserRef(CallContext cntx, ShortMessageAudience entity);

		[OperationContract]
		ShortMessageAudience LoadEntityByKey(CallContext cntx, string _MsgID, string _UserID);

		/// <summary>
		/// Parameter names become element names in the SOAP body, so futherDrillSets is part of
		/// this contract as spelled too.
		/// </summary>
		[OperationContract]
		ShortMessageAudience LoadEntityGraphRecurs(CallContext cntx, string _MsgID, string _UserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<ShortMessageAudience> LoadEntityByNature(CallContext cntx, string _MsgID, string _UserID);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		/// <summary>
		/// In SOAP, tkstr and the other arguments are matched by element name, not position.
		/// </summary>
		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
