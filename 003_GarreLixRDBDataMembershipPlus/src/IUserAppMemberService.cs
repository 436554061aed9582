/*
 * Declares two WCF service contracts for UserAppMember entities with matching operation lists: one
 * serves each operation as an HTTP POST with JSON in and out, and the other exposes them as plain
 * SOAP operations. A member is addressed by the string pair _ApplicationID then _UserID. Besides
 * the shared set, paging, query and constraint operations, this contract reaches related data
 * through separate calls for the application, the user, the member callbacks, a comment text and
 * an icon image. The comment and the icon each have their own load and update pair, keyed by the
 * same two strings.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// REST contract of UserAppMemberService (webHttpBinding): the public operations of UserAppMemberServiceImpl,
	/// each a POST with a wrapped JSON body.
	/// </summary>
	[ServiceContract]
	public interface IUserAppMemberService
	{
		/// <summary>
		/// Without a UriTemplate the address is the endpoint plus the method name. The Wrapped body
		/// style makes the JSON request an object keyed by parameter name, so cntx and filter are
		/// the names clients send.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserAppMemberSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// Void and not one-way: the caller still waits for the reply and receives faults, but gets
		/// nothing that reports per-entity results as AddOrUpdateEntities does.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void EnqueueNewOrUpdateEntities(CallContext cntx, UserAppMemberSet set, UserAppMember[] entities);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ChangeOpResults<UserAppMemberUpdateResult> AddOrUpdateEntities(CallContext cntx, UserAppMemberSet set, UserAppMember[] entities);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		OperationResults DeleteEntities(CallContext cntx, UserAppMemberSet set, UserAppMember[] entities);

		/// <summary>
		/// Pages continue from prevlast, the last member of the previous page. GetPageItems takes
		/// identical arguments and returns only the items, without the UserAppMemberPageBlock
		/// wrapper.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserAppMemberPageBlock NextPageBlock(CallContext cntx, UserAppMemberSet set, QueryExpresion qexpr, UserAppMember prevlast);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserAppMember> GetPageItems(CallContext cntx, UserAppMemberSet set, QueryExpresion qexpr, UserAppMember prevlast);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long QueryEntityCount(CallContext cntx, UserAppMemberSet set, QueryExpresion qexpr);

		/// <summary>
		/// The IEnumerable result is written to the reply as a JSON array, so the client receives a
		/// full collection.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserAppMember> QueryDatabase(CallContext cntx, UserAppMemberSet set, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserAppMember> QueryDatabaseLimited(CallContext cntx, UserAppMemberSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long ConstraintQueryEntityCount(CallContext cntx, UserAppMemberSet set, UserAppMemberSetConstraints constraints, QueryExpresion qexpr);

		/// <summary>
		/// Takes an array of UserAppMemberSetConstraints and returns an array of ConstraintsPtr,
		/// whereas the other constraint operations take a single constraints object.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, UserAppMemberSet set, UserAppMemberSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserAppMember> ConstraintQuery(CallContext cntx, UserAppMemberSet set, UserAppMemberSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserAppMember> ConstraintQueryLimited(CallContext cntx, UserAppMemberSet set, UserAppMemberSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// Uses an int max and a string nextId in place of the prevlast entity that the page
		/// operations use.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserAppMemberSetConstraintsColl QuerySetConstraints(CallContext cntx, UserAppMemberSet set, QueryExpresion qexpr, int max, string nextId);

		/// <summary>
		/// Four materialize operations each take the whole entity. This one and MaterializeUserRef
		/// each return one related object, while the two callback operations below differ from each
		/// other in return type.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		Application_ MaterializeApplication_Ref(CallContext cntx, UserAppMember entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		User MaterializeUserRef(CallContext cntx, UserAppMember entity);

		/// <summary>
		/// Returns a MemberCallbackSet, whereas MaterializeAllMemberCallbacks returns the
		/// MemberCallback items themselves as a sequence.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		MemberCallbackSet MaterializeMemberCallbacks(CallContext cntx, UserAppMember entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<MemberCallback> MaterializeAllMemberCallbacks(CallContext cntx, UserAppMember entity);

		/// <summary>
		/// Key order here is _ApplicationID then _UserID. Both are strings, so swapped arguments
		/// still compile, and the underscore names are the JSON member names.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserAppMember LoadEntityByKey(CallContext cntx, string _ApplicationID, string _UserID);

		/// <summary>
		/// Under the wrapped body style, excludedSets and futherDrillSets are the wire names of the
		/// two arrays, so renaming either breaks existing callers.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserAppMember LoadEntityGraphRecurs(CallContext cntx, string _ApplicationID, string _UserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		List<UserAppMember> LoadEntityByNature(CallContext cntx, string _ApplicationID, string _UserID);

		/// <summary>
		/// Reads the comment as a separate string by key; UpdateEntityComment writes it back
		/// through its data parameter.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		string LoadEntityComment(CallContext cntx, string _ApplicationID, string _UserID);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void UpdateEntityComment(CallContext cntx, string _ApplicationID, string _UserID, string data);

		/// <summary>
		/// DataContractJsonSerializer writes a byte array as a JSON array of numbers, one per byte,
		/// so an icon of n bytes arrives as n numbers. The SOAP contract sends the same array as
		/// base64 text.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		byte[] LoadEntityIconImg(CallContext cntx, string _ApplicationID, string _UserID);

		/// <summary>
		/// _IconLastModified is nullable, so a JSON null is accepted for it. The image bytes travel
		/// as the last parameter, data, alongside the MIME string _IconMime.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void UpdateEntityIconImg(CallContext cntx, string _ApplicationID, string _UserID, DateTime? _IconLastModified, string _IconMime, byte[] data);

		/// <summary>
		/// These two operations take no entity set and return TokenOptions, given either the sorter
		/// tokens so far or qexpr and tkstr.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}

	/// <summary>
	/// SOAP contract of UserAppMemberService2 (basicHttpBinding): the same operations.
	/// </summary>
	[ServiceContract]
	public interface IUserAppMemberService2
	{
		/// <summary>
		/// Without WebInvoke each operation is addressed by its SOAP action, which by default is
		/// the contract namespace, the interface name and the method name. Renaming
		/// IUserAppMemberService2 or a method therefore changes what clients send.
		/// </summary>
		[OperationContract]
		UserAppMemberSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// Signatures mirror IUserAppMemberService parameter for parameter, which lets one class
		/// implement both interfaces with a single method per operation.
		/// </summary>
		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, UserAppMemberSet set, UserAppMember[] entities);

		[OperationContract]
		ChangeOpResults<UserAppMemberUpdateResult> AddOrUpdateEntities(CallContext cntx, UserAppMemberSet set, UserAppMember[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, UserAppMemberSet set, UserAppMember[] entities);

		[OperationContract]
		UserAppMemberPageBlock NextPageBlock(CallContext cntx, UserAppMemberSet set, QueryExpresion qexpr, UserAppMember prevlast);

		[OperationContract]
		IEnumerable<UserAppMember> GetPageItems(CallContext cntx, UserAppMemberSet set, QueryExpresion qexpr, UserAppMember prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, UserAppMemberSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserAppMember> QueryDatabase(CallContext cntx, UserAppMemberSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserAppMember> QueryDatabaseLimited(CallContext cntx, UserAppMemberSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, UserAppMemberSet set, UserAppMemberSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, UserAppMemberSet set, UserAppMemberSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserAppMember> ConstraintQuery(CallContext cntx, UserAppMemberSet set, UserAppMemberSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserAppMember> ConstraintQueryLimited(CallContext cntx, UserAppMemberSet set, UserAppMemberSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		UserAppMemberSetConstraintsColl QuerySetConstraints(CallContext cntx, UserAppMemberSet set, QueryExpresion qexpr, int max, string nextId);

		[OperationContract]
		Application_ MaterializeApplication_Ref(CallContext cntx, UserAppMember entity);

		/// <summary>
		/// As in the REST contract, each materialize call takes the full UserAppMember rather than
		/// its key strings.
		/// </summary>
		[OperationContract]
		User MaterializeUserRef(CallContext cntx, UserAppMember entity);

		[OperationContract]
		MemberCallbackSet MaterializeMemberCallbacks(CallContext cntx, UserAppMember entity);

		[OperationContract]
		IEnumerable<MemberCallback> MaterializeAllMemberCallbacks(CallContext cntx, UserAppMember entity);

		[OperationContract]
		UserAppMember LoadEntityByKey(CallContext cntx, string _ApplicationID, string _UserID);

		[OperationContract]
		UserAppMember LoadEntityGraphRecurs(CallContext cntx, string _ApplicationID, string _UserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<UserAppMember> LoadEntityByNature(CallContext cntx, string _ApplicationID, string _UserID);

		[OperationContract]
		string LoadEntityComment(CallContext cntx, string _ApplicationID, string _UserID);

		[OperationContract]
		void UpdateEntityComment(CallContext cntx, string _ApplicationID, string _UserID, string data);

		[OperationContract]
		byte[] LoadEntityIconImg(CallContext cntx, string _ApplicationID, string _UserID);

		/// <summary>
		/// Here the byte array is serialized as base64 inside the SOAP body, and the nullable
		/// _IconLastModified can be sent as nil.
		/// </summary>
		[OperationContract]
		void UpdateEntityIconImg(CallContext cntx, string _ApplicationID, string _UserID, DateTime? _IconLastModified, string _IconMime, byte[] data);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
