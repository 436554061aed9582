/*
 * Declares REST and SOAP WCF contracts for UserGroupMember entities, whose key is the pair of
 * strings _UserGroupID and _UserID; every key lookup passes them together. The operations follow
 * the same pattern of set information, batch writes, paging, counts, constraint queries over
 * UserGroupMemberSetConstraints and token options. They add calls that load the referenced
 * UserGroup and User for one member.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// REST contract of UserGroupMemberService (webHttpBinding): the public operations of UserGroupMemberServiceImpl,
	/// each a POST with a wrapped JSON body.
	/// </summary>
	[ServiceContract]
	public interface IUserGroupMemberService
	{
		/// <summary>
		/// A REST call here is a POST to the endpoint address plus the method name, such as
		/// GetSetInfo, with a body like {"cntx": {...}, "filter": "..."}.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserGroupMemberSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// This takes the same set and entities arguments as AddOrUpdateEntities, but only that
		/// operation returns data, a ChangeOpResults of UserGroupMemberUpdateResult.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void EnqueueNewOrUpdateEntities(CallContext cntx, UserGroupMemberSet set, UserGroupMember[] entities);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ChangeOpResults<UserGroupMemberUpdateResult> AddOrUpdateEntities(CallContext cntx, UserGroupMemberSet set, UserGroupMember[] entities);

		/// <summary>
		/// Whole UserGroupMember objects are sent, not key pairs, and the outcome comes back as
		/// OperationResults.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		OperationResults DeleteEntities(CallContext cntx, UserGroupMemberSet set, UserGroupMember[] entities);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserGroupMemberPageBlock NextPageBlock(CallContext cntx, UserGroupMemberSet set, QueryExpresion qexpr, UserGroupMember prevlast);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserGroupMember> GetPageItems(CallContext cntx, UserGroupMemberSet set, QueryExpresion qexpr, UserGroupMember prevlast);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long QueryEntityCount(CallContext cntx, UserGroupMemberSet set, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserGroupMember> QueryDatabase(CallContext cntx, UserGroupMemberSet set, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserGroupMember> QueryDatabaseLimited(CallContext cntx, UserGroupMemberSet set, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// The count comes back as a long. Like QueryEntityCount it takes qexpr, but a
		/// UserGroupMemberSetConstraints travels with it.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long ConstraintQueryEntityCount(CallContext cntx, UserGroupMemberSet set, UserGroupMemberSetConstraints constraints, QueryExpresion qexpr);

		/// <summary>
		/// This is the only constraint operation here that takes an array of constraint sets, and
		/// its reply is a ConstraintsPtr array rather than entities.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, UserGroupMemberSet set, UserGroupMemberSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserGroupMember> ConstraintQuery(CallContext cntx, UserGroupMemberSet set, UserGroupMemberSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserGroupMember> ConstraintQueryLimited(CallContext cntx, UserGroupMemberSet set, UserGroupMemberSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserGroupMemberSetConstraintsColl QuerySetConstraints(CallContext cntx, UserGroupMemberSet set, QueryExpresion qexpr, int max, string nextId);

		/// <summary>
		/// MaterializeUserGroupRef and MaterializeUserRef each return one object. A JSON reply is
		/// therefore a single object, or null, under the wrapped Result member.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserGroup MaterializeUserGroupRef(CallContext cntx, UserGroupMember entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		User MaterializeUserRef(CallContext cntx, UserGroupMember entity);

		/// <summary>
		/// Both key parts are strings and each is its own member of the wrapped body, for example
		/// {"cntx": {...}, "_UserGroupID": "g1", "_UserID": "u1"}.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserGroupMember LoadEntityByKey(CallContext cntx, string _UserGroupID, string _UserID);

		/// <summary>
		/// The two key strings are followed by the EntitySetType and EntitySetRelation arrays.
		/// Because of the wrapped body style, all four parameter names are JSON member names.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserGroupMember LoadEntityGraphRecurs(CallContext cntx, string _UserGroupID, string _UserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		/// <summary>
		/// This takes the same two strings as LoadEntityByKey but returns a List. It can therefore
		/// yield zero or several members where LoadEntityByKey yields one object.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		List<UserGroupMember> LoadEntityByNature(CallContext cntx, string _UserGroupID, string _UserID);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}

	/// <summary>
	/// SOAP contract of UserGroupMemberService2 (basicHttpBinding): the same operations.
	/// </summary>
	[ServiceContract]
	public interface IUserGroupMemberService2
	{
		/// <summary>
		/// The SOAP action for each operation is built from the default namespace, the interface
		/// name IUserGroupMemberService2 and the method name. The REST and SOAP contracts therefore
		/// expose the same signatures under different contract names.
		/// </summary>
		[OperationContract]
		UserGroupMemberSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, UserGroupMemberSet set, UserGroupMember[] entities);

		[OperationContract]
		ChangeOpResults<UserGroupMemberUpdateResult> AddOrUpdateEntities(CallContext cntx, UserGroupMemberSet set, UserGroupMember[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, UserGroupMemberSet set, UserGroupMember[] entities);

		[OperationContract]
		UserGroupMemberPageBlock NextPageBlock(CallContext cntx, UserGroupMemberSet set, QueryExpresion qexpr, UserGroupMember prevlast);

		[OperationContract]
		IEnumerable<UserGroupMember> GetPageItems(CallContext cntx, UserGroupMemberSet set, QueryExpresion qexpr, UserGroupMember prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, UserGroupMemberSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserGroupMember> QueryDatabase(CallContext cntx, UserGroupMemberSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserGroupMember> QueryDatabaseLimited(CallContext cntx, UserGroupMemberSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, UserGroupMemberSet set, UserGroupMemberSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, UserGroupMemberSet set, UserGroupMemberSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserGroupMember> ConstraintQuery(CallContext cntx, UserGroupMemberSet set, UserGroupMemberSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserGroupMember> ConstraintQueryLimited(CallContext cntx, UserGroupMemberSet set, UserGroupMemberSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		UserGroupMemberSetConstraintsColl QuerySetConstraints(CallContext cntx, UserGroupMemberSet set, QueryExpresion qexpr, int max, string nextId);

		[OperationContract]
		UserGroup MaterializeUserGroupRef(CallContext cntx, UserGroupMember entity);

		[OperationContract]
		User MaterializeUserRef(CallContext cntx, UserGroupMember entity);

		/// <summary>
		/// If one class implements both interfaces, one public method with this signature satisfies
		/// both contracts. Changing a parameter or return type in only one interface would then
		/// require a second method.
		/// </summary>
		[OperationContract]
		UserGroupMember LoadEntityByKey(CallContext cntx, string _UserGroupID, string _UserID);

		[OperationContract]
		UserGroupMember LoadEntityGraphRecurs(CallContext cntx, string _UserGroupID, string _UserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<UserGroupMember> LoadEntityByNature(CallContext cntx, string _UserGroupID, string _UserID);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		/// <summary>
		/// A method added to this interface is exposed only if it carries OperationContract.
		/// Without the attribute it is not part of the SOAP contract, even though implementers must
		/// still provide it.
		/// </summary>
		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
