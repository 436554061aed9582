/*
 * Declares the REST and SOAP contracts for ShortMessage entities, each keyed by a single string
 * _ID. Apart from the query, paging, counting and constraint operations, they expose three more
 * groups. Materialize operations turn one ShortMessage into the related objects or sets of other
 * entity types. Hierarchy operations pass EntityAbs<ShortMessage> nodes between client and
 * service. Two operations read and write the message's raw bytes separately from the entity. The
 * two interfaces stay signature-identical, so one class can implement both with shared public
 * methods. Every operation starts with a CallContext.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// REST contract of ShortMessageService (webHttpBinding): the public operations of ShortMessageServiceImpl,
	/// each a POST with a wrapped JSON body.
	/// </summary>
	[ServiceContract]
	public interface IShortMessageService
	{
		/// <summary>
		/// With no UriTemplate, each operation's URL segment is its method name. In the JSON body,
		/// each argument is keyed by its C# parameter name.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ShortMessageSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// This void operation is not marked IsOneWay. The client blocks until the service answers
		/// and sees any fault it raises.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void EnqueueNewOrUpdateEntities(CallContext cntx, ShortMessageSet set, ShortMessage[] entities);

		/// <summary>
		/// This has three body parameters, so the wrapped style is required; WCF refuses more than
		/// one body parameter under the bare style. The generic
		/// ChangeOpResults&lt;ShortMessageUpdateResult&gt; is returned under
		/// AddOrUpdateEntitiesResult.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ChangeOpResults<ShortMessageUpdateResult> AddOrUpdateEntities(CallContext cntx, ShortMessageSet set, ShortMessage[] entities);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		OperationResults DeleteEntities(CallContext cntx, ShortMessageSet set, ShortMessage[] entities);

		/// <summary>
		/// prevlast is a complete ShortMessage data contract object, not an identifier. Members
		/// omitted by the client arrive with their defaults.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ShortMessagePageBlock NextPageBlock(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr, ShortMessage prevlast);

		/// <summary>
		/// If the implementation returns a lazily evaluated sequence, WCF enumerates it only while
		/// writing the response. Failures during that enumeration occur after the method body has
		/// finished.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<ShortMessage> GetPageItems(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr, ShortMessage prevlast);

		/// <summary>
		/// The 64-bit count goes out as a JSON number under QueryEntityCountResult.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long QueryEntityCount(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<ShortMessage> QueryDatabase(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr);

		/// <summary>
		/// The contract places no bound on maxRecords, so zero or negative values pass straight
		/// through to the implementation.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<ShortMessage> QueryDatabaseLimited(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long ConstraintQueryEntityCount(CallContext cntx, ShortMessageSet set, ShortMessageSetConstraints constraints, QueryExpresion qexpr);

		/// <summary>
		/// Unlike the single-constraint operations around it, this one takes an array of constraint
		/// sets and returns ConstraintsPtr values.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, ShortMessageSet set, ShortMessageSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<ShortMessage> ConstraintQuery(CallContext cntx, ShortMessageSet set, ShortMessageSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<ShortMessage> ConstraintQueryLimited(CallContext cntx, ShortMessageSet set, ShortMessageSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// Method names such as MaterializeApplication_Ref are used as they stand for the URL
		/// segment and for the result key MaterializeApplication_RefResult. Renaming them changes
		/// both.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		Application_ MaterializeApplication_Ref(CallContext cntx, ShortMessage entity);

		/// <summary>
		/// Here the argument and the result are both ShortMessage. It is the only Materialize
		/// operation whose target type is the same as its source type.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ShortMessage MaterializeUpperRef(CallContext cntx, ShortMessage entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ShortMessageType MaterializeShortMessageTypeRef(CallContext cntx, ShortMessage entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserGroup MaterializeUserGroupRef(CallContext cntx, ShortMessage entity);

		/// <summary>
		/// MaterializeUser_FromID and MaterializeUser_ToID have identical signatures and differ
		/// only by name. WCF identifies operations by name, so the two names must stay distinct or
		/// the contract will not load.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		User MaterializeUser_FromID(CallContext cntx, ShortMessage entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		User MaterializeUser_ToID(CallContext cntx, ShortMessage entity);

		/// <summary>
		/// max and nextId travel as a JSON number and a string (or null) under exactly those keys.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ShortMessageSetConstraintsColl QuerySetConstraints(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr, int max, string nextId);

		/// <summary>
		/// The Materialize operations come in pairs. One returns a set object of the related type,
		/// such as ShortMessageAttachmentSet. The matching MaterializeAll form returns the related
		/// entities as a sequence.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ShortMessageAttachmentSet MaterializeShortMessageAttachments(CallContext cntx, ShortMessage entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<ShortMessageAttachment> MaterializeAllShortMessageAttachments(CallContext cntx, ShortMessage entity);

		/// <summary>
		/// This follows the same pairing as the attachment operations, with ShortMessageAudienceSet
		/// as the set form and ShortMessageAudience entities as the sequence form.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ShortMessageAudienceSet MaterializeShortMessageAudiences(CallContext cntx, ShortMessage entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<ShortMessageAudience> MaterializeAllShortMessageAudiences(CallContext cntx, ShortMessage entity);

		/// <summary>
		/// This pair maps a ShortMessage to a ShortMessageSet or to ShortMessage entities, both of
		/// its own type.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ShortMessageSet MaterializeShortMessages(CallContext cntx, ShortMessage entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<ShortMessage> MaterializeAllShortMessages(CallContext cntx, ShortMessage entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ShortMessage LoadEntityByKey(CallContext cntx, string _ID);

		/// <summary>
		/// futherDrillSets keeps its spelling as the JSON key. excludedSets and futherDrillSets
		/// arrive from JSON arrays, and an omitted property yields null, not an empty array.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ShortMessage LoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		List<ShortMessage> LoadEntityByNature(CallContext cntx, string _ID);

		/// <summary>
		/// This is the only operation that takes nothing but the call context. Its wrapped request
		/// body holds just the cntx property.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<EntityAbs<ShortMessage>> LoadEntitySetRoots(CallContext cntx);

		/// <summary>
		/// The client sends an EntityAbs&lt;ShortMessage&gt; node object back in the request, and
		/// the result is another node of the same type. The data contract of the generic EntityAbs
		/// therefore has to round-trip through JSON intact.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		EntityAbs<ShortMessage> LoadEntityParent(CallContext cntx, EntityAbs<ShortMessage> node);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<EntityAbs<ShortMessage>> LoadEntityChildren(CallContext cntx, EntityAbs<ShortMessage> node);

		/// <summary>
		/// This takes a plain ShortMessage, not a node, and returns an
		/// EntityAbs&lt;ShortMessage&gt; node.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		EntityAbs<ShortMessage> LoadEntityFullHierarchyRecurs(CallContext cntx, ShortMessage entity);

		/// <summary>
		/// uplev and lowlev are ints that the contract does not bound. Negative or very large
		/// values reach the implementation unchanged.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		EntityAbs<ShortMessage> LoadEntityHierarchyRecurs(CallContext cntx, ShortMessage entity, int uplev, int lowlev);

		/// <summary>
		/// Under the JSON serializer used by this contract, a byte[] is written as an array of
		/// numbers, one element per byte, not as a base64 string. A large message body therefore
		/// produces a JSON reply several times its size.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		byte[] LoadEntityMsgData(CallContext cntx, string _ID);

		/// <summary>
		/// data arrives from the same array-of-numbers JSON form. An empty array and a null or
		/// omitted data property reach the implementation as different values. No result is
		/// returned, but the call is still request-reply.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void UpdateEntityMsgData(CallContext cntx, string _ID, byte[] data);

		/// <summary>
		/// sorters is deserialized from a JSON array, and an omitted property yields null.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}

	/// <summary>
	/// SOAP contract of ShortMessageService2 (basicHttpBinding): the same operations.
	/// </summary>
	[ServiceContract]
	public interface IShortMessageService2
	{
		/// <summary>
		/// This contract mirrors the REST one operation for operation, without WebInvoke. Its SOAP
		/// actions derive from the default namespace, the contract name IShortMessageService2 and
		/// each method name, so renames change the actions that clients expect.
		/// </summary>
		[OperationContract]
		ShortMessageSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, ShortMessageSet set, ShortMessage[] entities);

		[OperationContract]
		ChangeOpResults<ShortMessageUpdateResult> AddOrUpdateEntities(CallContext cntx, ShortMessageSet set, ShortMessage[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, ShortMessageSet set, ShortMessage[] entities);

		[OperationContract]
		ShortMessagePageBlock NextPageBlock(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr, ShortMessage prevlast);

		[OperationContract]
		IEnumerable<ShortMessage> GetPageItems(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr, ShortMessage prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<ShortMessage> QueryDatabase(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<ShortMessage> QueryDatabaseLimited(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, ShortMessageSet set, ShortMessageSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, ShortMessageSet set, ShortMessageSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<ShortMessage> ConstraintQuery(CallContext cntx, ShortMessageSet set, ShortMessageSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<ShortMessage> ConstraintQueryLimited(CallContext cntx, ShortMessageSet set, ShortMessageSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		Application_ MaterializeApplication_Ref(CallContext cntx, ShortMessage entity);

		[OperationContract]
		ShortMessage MaterializeUpperRef(CallContext cntx, ShortMessage entity);

		[OperationContract]
		ShortMessageType MaterializeShortMessageTypeRef(CallContext cntx, ShortMessage entity);

		[OperationContract]
		UserGroup MaterializeUserGroupRef(CallContext cntx, ShortMessage entity);

		/// <summary>
		/// As in the REST contract, these two operations share a signature and are told apart only
		/// by their names.
		/// </summary>
		[OperationContract]
		User MaterializeUser_FromID(CallContext cntx, ShortMessage entity);

		[OperationContract]
		User MaterializeUser_ToID(CallContext cntx, ShortMessage entity);

		[OperationContract]
		ShortMessageSetConstraintsColl QuerySetConstraints(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr, int max, string nextId);

		[OperationContract]
		ShortMessageAttachmentSet MaterializeShortMessageAttachments(CallContext cntx, ShortMessage entity);

		[OperationContract]
		IEnumerable<ShortMessageAttachment> MaterializeAllShortMessageAttachments(CallContext cntx, ShortMessage entity);

		[OperationContract]
		ShortMessageAudienceSet MaterializeShortMessageAudiences(CallContext cntx, ShortMessage entity);

		[OperationContract]
		IEnumerable<ShortMessageAudience> MaterializeAllShortMessageAudiences(CallContext cntx, ShortMessage entity);

		[OperationContract]
		ShortMessageSet MaterializeShortMessages(CallContext cntx, ShortMessage entity);

		[OperationContract]
		IEnumerable<ShortMessage> MaterializeAllShortMessages(CallContext cntx, ShortMessage entity);

		[OperationContract]
		ShortMessage LoadEntityByKey(CallContext cntx, string _ID);

		[OperationContract]
		ShortMessage LoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<ShortMessage> LoadEntityByNature(CallContext cntx, string _ID);

		[OperationContract]
		IEnumerable<EntityAbs<ShortMessage>> LoadEntitySetRoots(CallContext cntx);

		[OperationContract]
		EntityAbs<ShortMessage> LoadEntityParent(CallContext cntx, EntityAbs<ShortMessage> node);

		[OperationContract]
		IEnumerable<EntityAbs<ShortMessage>> LoadEntityChildren(CallContext cntx, EntityAbs<ShortMessage> node);

		[OperationContract]
		EntityAbs<ShortMessage> LoadEntityFullHierarchyRecurs(CallContext cntx, ShortMessage entity);

		[OperationContract]
		EntityAbs<ShortMessage> LoadEntityHierarchyRecurs(CallContext cntx, ShortMessage entity, int uplev, int lowlev);

		/// <summary>
		/// In SOAP, the byte[] result is carried as base64 text, unlike the numeric JSON array of
		/// the REST contract.
		/// </summary>
		[OperationContract]
		byte[] LoadEntityMsgData(CallContext cntx, string _ID);

		/// <summary>
		/// The data bytes travel as base64 in the SOAP body, and the parameter name data is the
		/// element name clients must use.
		/// </summary>
		[OperationContract]
		void UpdateEntityMsgData(CallContext cntx, string _ID, byte[] data);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		/// <summary>
		/// Parameter names here become SOAP element names, so renaming qexpr or tkstr changes the
		/// message format.
		/// </summary>
		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
