/*
 * Declares the ShortMessageAttachment service contracts twice, as JSON over POST and as plain
 * operation contracts, with identical operation lists. An attachment is keyed by one string _ID
 * and has one related ShortMessage reached through MaterializeShortMessageRef. Its binary payload
 * is read and written through separate byte-array calls keyed by _ID alone, outside the entity set
 * operations. The two interfaces share no base, so each change has to be made in both.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// REST contract of ShortMessageAttachmentService (webHttpBinding): the public operations of ShortMessageAttachmentServiceImpl,
	/// each a POST with a wrapped JSON body.
	/// </summary>
	[ServiceContract]
	public interface IShortMessageAttachmentService
	{
		/// <summary>
		/// With no UriTemplate the call is a POST to the endpoint plus /GetSetInfo; the wrapped
		/// request is {"cntx": {...}, "filter": "..."} and the reply {"GetSetInfoResult": {...}}.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ShortMessageAttachmentSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// void without IsOneWay, so the operation is request-reply and faults reach the caller.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void EnqueueNewOrUpdateEntities(CallContext cntx, ShortMessageAttachmentSet set, ShortMessageAttachment[] entities);

		/// <summary>
		/// Same body as the enqueue call above, but returns a ChangeOpResults of
		/// ShortMessageAttachmentUpdateResult.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ChangeOpResults<ShortMessageAttachmentUpdateResult> AddOrUpdateEntities(CallContext cntx, ShortMessageAttachmentSet set, ShortMessageAttachment[] entities);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		OperationResults DeleteEntities(CallContext cntx, ShortMessageAttachmentSet set, ShortMessageAttachment[] entities);

		/// <summary>
		/// prevlast is a whole ShortMessageAttachment sent in the body as the member "prevlast",
		/// not just its key.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ShortMessageAttachmentPageBlock NextPageBlock(CallContext cntx, ShortMessageAttachmentSet set, QueryExpresion qexpr, ShortMessageAttachment prevlast);

		/// <summary>
		/// A deferred IEnumerable from the implementation is enumerated during reply serialization,
		/// after the method has returned, so errors raised then do not surface inside the method.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<ShortMessageAttachment> GetPageItems(CallContext cntx, ShortMessageAttachmentSet set, QueryExpresion qexpr, ShortMessageAttachment prevlast);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long QueryEntityCount(CallContext cntx, ShortMessageAttachmentSet set, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<ShortMessageAttachment> QueryDatabase(CallContext cntx, ShortMessageAttachmentSet set, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<ShortMessageAttachment> QueryDatabaseLimited(CallContext cntx, ShortMessageAttachmentSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long ConstraintQueryEntityCount(CallContext cntx, ShortMessageAttachmentSet set, ShortMessageAttachmentSetConstraints constraints, QueryExpresion qexpr);

		/// <summary>
		/// Takes an array of constraint sets and returns an array of ConstraintsPtr, unlike
		/// ConstraintQuery, which takes one ShortMessageAttachmentSetConstraints.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, ShortMessageAttachmentSet set, ShortMessageAttachmentSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<ShortMessageAttachment> ConstraintQuery(CallContext cntx, ShortMessageAttachmentSet set, ShortMessageAttachmentSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<ShortMessageAttachment> ConstraintQueryLimited(CallContext cntx, ShortMessageAttachmentSet set, ShortMessageAttachmentSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// max and nextId are sent as their own JSON members beside qexpr.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ShortMessageAttachmentSetConstraintsColl QuerySetConstraints(CallContext cntx, ShortMessageAttachmentSet set, QueryExpresion qexpr, int max, string nextId);

		/// <summary>
		/// Takes the whole attachment, not its key, and returns one ShortMessage.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ShortMessage MaterializeShortMessageRef(CallContext cntx, ShortMessageAttachment entity);

		/// <summary>
		/// The key is a single string; a wrapped request looks like {"cntx": {...}, "_ID": "..."}.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ShortMessageAttachment LoadEntityByKey(CallContext cntx, string _ID);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ShortMessageAttachment LoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		/// <summary>
		/// Takes the same string key as LoadEntityByKey but returns a List of
		/// ShortMessageAttachment rather than one entity.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		List<ShortMessageAttachment> LoadEntityByNature(CallContext cntx, string _ID);

		/// <summary>
		/// The WCF JSON serializer writes byte[] as an array of numbers, one per byte, so a
		/// three-byte payload comes back as {"LoadEntityMsgDataResult": [1,2,3]}; the reply is
		/// therefore several times the payload size and still bound by the binding's message size
		/// quota.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		byte[] LoadEntityMsgData(CallContext cntx, string _ID);

		/// <summary>
		/// data is sent as a JSON number array under the member "data"; void without IsOneWay, so a
		/// fault from the write reaches the caller.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void UpdateEntityMsgData(CallContext cntx, string _ID, byte[] data);

		/// <summary>
		/// Takes no ShortMessageAttachmentSet, only the context and a list of QToken.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}

	/// <summary>
	/// SOAP contract of ShortMessageAttachmentService2 (basicHttpBinding): the same operations.
	/// </summary>
	[ServiceContract]
	public interface IShortMessageAttachmentService2
	{
		/// <summary>
		/// No WebInvoke attributes here, so the binding's SOAP format applies; operation and
		/// parameter names still fix the actions and element names clients use.
		/// </summary>
		[OperationContract]
		ShortMessageAttachmentSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// Request-reply despite the void return, as IsOneWay is not set.
		/// </summary>
		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, ShortMessageAttachmentSet set, ShortMessageAttachment[] entities);

		[OperationContract]
		ChangeOpResults<ShortMessageAttachmentUpdateResult> AddOrUpdateEntities(CallContext cntx, ShortMessageAttachmentSet set, ShortMessageAttachment[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, ShortMessageAttachmentSet set, ShortMessageAttachment[] entities);

		[OperationContract]
		ShortMessageAttachmentPageBlock NextPageBlock(CallContext cntx, ShortMessageAttachmentSet set, QueryExpresion qexpr, ShortMessageAttachment prevlast);

		[OperationContract]
		IEnumerable<ShortMessageAttachment> GetPageItems(CallContext cntx, ShortMessageAttachmentSet set, QueryExpresion qexpr, ShortMessageAttachment prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, ShortMessageAttachmentSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<ShortMessageAttachment> QueryDatabase(CallContext cntx, ShortMessageAttachmentSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<ShortMessageAttachment> QueryDatabaseLimited(CallContext cntx, ShortMessageAttachmentSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, ShortMessageAttachmentSet set, ShortMessageAttachmentSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, ShortMessageAttachmentSet set, ShortMessageAttachmentSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<ShortMessageAttachment> ConstraintQuery(CallContext cntx, ShortMessageAttachmentSet set, ShortMessageAttachmentSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<ShortMessageAttachment> ConstraintQueryLimited(CallContext cntx, ShortMessageAttachmentSet set, ShortMessageAttachmentSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		ShortMessageAttachmentSetConstraintsColl QuerySetConstraints(CallContext cntx, ShortMessageAttachmentSet set, QueryExpresion qexpr, int max, string nextId);

		[OperationContract]
		ShortMessage MaterializeShortMessageRef(CallContext cntx, ShortMessageAttachment entity);

		/// <summary>
		/// The string key becomes an element named _ID in the SOAP request wrapper.
		/// </summary>
		[OperationContract]
		ShortMessageAttachment LoadEntityByKey(CallContext cntx, string _ID);

		[OperationContract]
		ShortMessageAttachment LoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<ShortMessageAttachment> LoadEntityByNature(CallContext cntx, string _ID);

		/// <summary>
		/// In the SOAP message the byte array is carried as base64 text, unlike the number array of
		/// the JSON contract.
		/// </summary>
		[OperationContract]
		byte[] LoadEntityMsgData(CallContext cntx, string _ID);

		/// <summary>
		/// Takes only the key and the bytes; there is no set parameter, as in the REST counterpart.
		/// </summary>
		[OperationContract]
		void UpdateEntityMsgData(CallContext cntx, string _ID, byte[] data);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		/// <summary>
		/// Last operation of the SOAP contract; keep it matched with
		/// IShortMessageAttachmentService, since nothing in the types links the two lists.
		/// </summary>
		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
