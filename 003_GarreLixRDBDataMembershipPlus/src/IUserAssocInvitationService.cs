/*
 * Declares two WCF service contracts for UserAssocInvitation entities with matching operation
 * lists: one maps each operation to an HTTP POST with JSON in and out, and the other exposes them
 * as plain SOAP operations. An invitation is addressed by the string pair _FromUserID then
 * _ToUserID, and both users can be loaded from an entity through separate materialize calls. The
 * invitation message has its own load and update pair keyed the same way. The remaining operations
 * cover the set, paging, queries, constraints and query-token hints, and every operation takes a
 * CallContext first.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// REST contract of UserAssocInvitationService (webHttpBinding): the public operations of UserAssocInvitationServiceImpl,
	/// each a POST with a wrapped JSON body.
	/// </summary>
	[ServiceContract]
	public interface IUserAssocInvitationService
	{
		/// <summary>
		/// With no UriTemplate, clients POST to the endpoint address plus the method name, and the
		/// Wrapped body style sends cntx and filter as named members of one JSON object.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserAssocInvitationSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// Not marked one-way, so although it returns nothing, the client still waits for a reply
		/// and receives faults; AddOrUpdateEntities is the variant that returns results.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void EnqueueNewOrUpdateEntities(CallContext cntx, UserAssocInvitationSet set, UserAssocInvitation[] entities);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ChangeOpResults<UserAssocInvitationUpdateResult> AddOrUpdateEntities(CallContext cntx, UserAssocInvitationSet set, UserAssocInvitation[] entities);

		/// <summary>
		/// Entities go in whole, not as key pairs, and the reply is OperationResults rather than
		/// the ChangeOpResults of the add-or-update call.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		OperationResults DeleteEntities(CallContext cntx, UserAssocInvitationSet set, UserAssocInvitation[] entities);

		/// <summary>
		/// Continues after prevlast, the previous page's last invitation. GetPageItems takes the
		/// same arguments and returns bare items instead of a UserAssocInvitationPageBlock.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserAssocInvitationPageBlock NextPageBlock(CallContext cntx, UserAssocInvitationSet set, QueryExpresion qexpr, UserAssocInvitation prevlast);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserAssocInvitation> GetPageItems(CallContext cntx, UserAssocInvitationSet set, QueryExpresion qexpr, UserAssocInvitation prevlast);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long QueryEntityCount(CallContext cntx, UserAssocInvitationSet set, QueryExpresion qexpr);

		/// <summary>
		/// IEnumerable results are written as a JSON array, so the client gets the whole collection
		/// in one reply.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserAssocInvitation> QueryDatabase(CallContext cntx, UserAssocInvitationSet set, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserAssocInvitation> QueryDatabaseLimited(CallContext cntx, UserAssocInvitationSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long ConstraintQueryEntityCount(CallContext cntx, UserAssocInvitationSet set, UserAssocInvitationSetConstraints constraints, QueryExpresion qexpr);

		/// <summary>
		/// The only constraint operation here that takes an array of
		/// UserAssocInvitationSetConstraints; it answers with an array of ConstraintsPtr.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, UserAssocInvitationSet set, UserAssocInvitationSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserAssocInvitation> ConstraintQuery(CallContext cntx, UserAssocInvitationSet set, UserAssocInvitationSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserAssocInvitation> ConstraintQueryLimited(CallContext cntx, UserAssocInvitationSet set, UserAssocInvitationSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// Continues from a string nextId with an int max, unlike the entity-based prevlast of the
		/// page operations.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserAssocInvitationSetConstraintsColl QuerySetConstraints(CallContext cntx, UserAssocInvitationSet set, QueryExpresion qexpr, int max, string nextId);

		/// <summary>
		/// Both materialize operations take the same whole entity and return a User. They differ
		/// only in name, so which user each one returns is fixed by the implementation, not by the
		/// signature.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		User MaterializeUser_FromUserID(CallContext cntx, UserAssocInvitation entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		User MaterializeUser_ToUserID(CallContext cntx, UserAssocInvitation entity);

		/// <summary>
		/// The key is _FromUserID then _ToUserID. Both are strings, so arguments passed in the
		/// wrong order still compile, and those names are the JSON members clients send.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserAssocInvitation LoadEntityByKey(CallContext cntx, string _FromUserID, string _ToUserID);

		/// <summary>
		/// Under the wrapped body style, excludedSets and futherDrillSets are both wire names, so
		/// renaming either breaks existing callers.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserAssocInvitation LoadEntityGraphRecurs(CallContext cntx, string _FromUserID, string _ToUserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		/// <summary>
		/// Returns a List for the same key pair, so it may hold zero, one or more invitations,
		/// where LoadEntityByKey returns one.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		List<UserAssocInvitation> LoadEntityByNature(CallContext cntx, string _FromUserID, string _ToUserID);

		/// <summary>
		/// Loads the message text alone by key; UpdateEntityInvitationMessage writes it back
		/// through its data parameter.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		string LoadEntityInvitationMessage(CallContext cntx, string _FromUserID, string _ToUserID);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void UpdateEntityInvitationMessage(CallContext cntx, string _FromUserID, string _ToUserID, string data);

		/// <summary>
		/// The token operations take no entity set and return TokenOptions, given either the sorter
		/// tokens so far or qexpr with the string tkstr.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}

	/// <summary>
	/// SOAP contract of UserAssocInvitationService2 (basicHttpBinding): the same operations.
	/// </summary>
	[ServiceContract]
	public interface IUserAssocInvitationService2
	{
		/// <summary>
		/// Without WebInvoke each operation is matched by SOAP action, which by default is built
		/// from the contract namespace, the interface name and the method name. Renaming
		/// IUserAssocInvitationService2 or a method therefore changes what clients send.
		/// </summary>
		[OperationContract]
		UserAssocInvitationSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// Parameter names and order match the REST contract, so one implementing method can
		/// satisfy both interfaces; change them in both places together.
		/// </summary>
		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, UserAssocInvitationSet set, UserAssocInvitation[] entities);

		[OperationContract]
		ChangeOpResults<UserAssocInvitationUpdateResult> AddOrUpdateEntities(CallContext cntx, UserAssocInvitationSet set, UserAssocInvitation[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, UserAssocInvitationSet set, UserAssocInvitation[] entities);

		[OperationContract]
		UserAssocInvitationPageBlock NextPageBlock(CallContext cntx, UserAssocInvitationSet set, QueryExpresion qexpr, UserAssocInvitation prevlast);

		[OperationContract]
		IEnumerable<UserAssocInvitation> GetPageItems(CallContext cntx, UserAssocInvitationSet set, QueryExpresion qexpr, UserAssocInvitation prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, UserAssocInvitationSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserAssocInvitation> QueryDatabase(CallContext cntx, UserAssocInvitationSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserAssocInvitation> QueryDatabaseLimited(CallContext cntx, UserAssocInvitationSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, UserAssocInvitationSet set, UserAssocInvitationSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, UserAssocInvitationSet set, UserAssocInvitationSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserAssocInvitation> ConstraintQuery(CallContext cntx, UserAssocInvitationSet set, UserAssocInvitationSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserAssocInvitation> ConstraintQueryLimited(CallContext cntx, UserAssocInvitationSet set, UserAssocInvitationSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		UserAssocInvitationSetConstraintsColl QuerySetConstraints(CallContext cntx, UserAssocInvitationSet set, QueryExpresion qexpr, int max, string nextId);

		/// <summary>
		/// Here too the two materialize calls share a signature and differ only by name.
		/// </summary>
		[OperationContract]
		User MaterializeUser_FromUserID(CallContext cntx, UserAssocInvitation entity);

		[OperationContract]
		User MaterializeUser_ToUserID(CallContext cntx, UserAssocInvitation entity);

		[OperationContract]
		UserAssocInvitation LoadEntityByKey(CallContext cntx, string _FromUserID, string _ToUserID);

		[OperationContract]
		UserAssocInvitation LoadEntityGraphRecurs(CallContext cntx, string _FromUserID, string _ToUserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<UserAssocInvitation> LoadEntityByNature(CallContext cntx, string _FromUserID, string _ToUserID);

		/// <summary>
		/// The message goes as an ordinary string element in the SOAP body, with the key pair as
		/// the two preceding parameters.
		/// </summary>
		[OperationContract]
		string LoadEntityInvitationMessage(CallContext cntx, string _FromUserID, string _ToUserID);

		[OperationContract]
		void UpdateEntityInvitationMessage(CallContext cntx, string _FromUserID, string _ToUserID, string data);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
