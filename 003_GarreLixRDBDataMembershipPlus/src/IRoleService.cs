/*
 * Declares the Role service contracts twice, as JSON over POST and as plain operation contracts,
 * with identical operation lists. Besides the set, paging, query and constraint calls, there are
 * operations that go from a Role to one related Application_ or Role, or to collections of Role,
 * UserGroupAdminRole, UsersInRole and UsersRoleHistory, each in a set form and a flat IEnumerable
 * form. A Role is keyed by one int _ID, and its description text has separate load and update
 * calls keyed by that _ID. The two interfaces share no base, so every change must be mirrored by
 * hand.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// REST contract of RoleService (webHttpBinding): the public operations of RoleServiceImpl,
	/// each a POST with a wrapped JSON body.
	/// </summary>
	[ServiceContract]
	public interface IRoleService
	{
		/// <summary>
		/// As with every WebInvoke operation here, the default address is the method name: a POST
		/// to the endpoint plus /GetSetInfo, with the request {"cntx": {...}, "filter": "..."} and
		/// the reply {"GetSetInfoResult": {...}}.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		RoleSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// void without IsOneWay, so the client still waits for the reply and receives any fault.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void EnqueueNewOrUpdateEntities(CallContext cntx, RoleSet set, Role[] entities);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ChangeOpResults<RoleUpdateResult> AddOrUpdateEntities(CallContext cntx, RoleSet set, Role[] entities);

		/// <summary>
		/// Returns OperationResults rather than the ChangeOpResults of RoleUpdateResult that
		/// AddOrUpdateEntities returns.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		OperationResults DeleteEntities(CallContext cntx, RoleSet set, Role[] entities);

		/// <summary>
		/// prevlast is a whole Role carried in the body as the member "prevlast", not a key.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		RolePageBlock NextPageBlock(CallContext cntx, RoleSet set, QueryExpresion qexpr, Role prevlast);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<Role> GetPageItems(CallContext cntx, RoleSet set, QueryExpresion qexpr, Role prevlast);

		/// <summary>
		/// Returns a long; ConstraintQueryEntityCount below returns a long too, with a
		/// RoleSetConstraints inserted between set and qexpr.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long QueryEntityCount(CallContext cntx, RoleSet set, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<Role> QueryDatabase(CallContext cntx, RoleSet set, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<Role> QueryDatabaseLimited(CallContext cntx, RoleSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long ConstraintQueryEntityCount(CallContext cntx, RoleSet set, RoleSetConstraints constraints, QueryExpresion qexpr);

		/// <summary>
		/// Takes an array of RoleSetConstraints and returns an array of ConstraintsPtr, unlike the
		/// neighbouring constraint calls that take one RoleSetConstraints.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, RoleSet set, RoleSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<Role> ConstraintQuery(CallContext cntx, RoleSet set, RoleSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<Role> ConstraintQueryLimited(CallContext cntx, RoleSet set, RoleSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// max and nextId travel as separate JSON members beside qexpr.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		RoleSetConstraintsColl QuerySetConstraints(CallContext cntx, RoleSet set, QueryExpresion qexpr, int max, string nextId);

		/// <summary>
		/// Takes the whole Role and returns a single Application_; the trailing underscore is part
		/// of both the type name and the operation name, and so of the URL.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		Application_ MaterializeApplication_Ref(CallContext cntx, Role entity);

		/// <summary>
		/// Input and output are both Role, so this operation relates a Role to another Role;
		/// MaterializeRoles and MaterializeAllRoles below take a Role too but return a RoleSet and
		/// an IEnumerable of Role.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		Role MaterializeUpperRef(CallContext cntx, Role entity);

		/// <summary>
		/// Each related collection has two operations: Materialize...s returns the set type,
		/// RoleSet here, and MaterializeAll...s returns an IEnumerable of the entities; the same
		/// pairing repeats for UserGroupAdminRole, UsersInRole and UsersRoleHistory.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		RoleSet MaterializeRoles(CallContext cntx, Role entity);

		/// <summary>
		/// If the implementation returns a deferred sequence, it is enumerated while WCF serializes
		/// the reply after the method returns, so errors during enumeration appear then.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<Role> MaterializeAllRoles(CallContext cntx, Role entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserGroupAdminRoleSet MaterializeUserGroupAdminRoles(CallContext cntx, Role entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserGroupAdminRole> MaterializeAllUserGroupAdminRoles(CallContext cntx, Role entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UsersInRoleSet MaterializeUsersInRoles(CallContext cntx, Role entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UsersInRole> MaterializeAllUsersInRoles(CallContext cntx, Role entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UsersRoleHistorySet MaterializeUsersRoleHistorys(CallContext cntx, Role entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UsersRoleHistory> MaterializeAllUsersRoleHistorys(CallContext cntx, Role entity);

		/// <summary>
		/// The key is a single int; a wrapped request looks like {"cntx": {...}, "_ID": 42}, the
		/// underscore name being part of the JSON.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		Role LoadEntityByKey(CallContext cntx, int _ID);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		Role LoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		/// <summary>
		/// Takes the same int key as LoadEntityByKey but returns a List of Role instead of one
		/// Role.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		List<Role> LoadEntityByNature(CallContext cntx, int _ID);

		/// <summary>
		/// Description text has its own pair of calls keyed only by _ID, with no RoleSet parameter;
		/// the reply wraps the string as {"LoadEntityDescriptionResult": "..."}.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		string LoadEntityDescription(CallContext cntx, int _ID);

		/// <summary>
		/// data is the string written for _ID; the void return is still request-reply, so any fault
		/// from the update reaches the caller.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void UpdateEntityDescription(CallContext cntx, int _ID, string data);

		/// <summary>
		/// Takes no RoleSet, only the context and a list of QToken; GetNextFilterOps below takes
		/// the context, a QueryExpresion and the string tkstr.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}

	/// <summary>
	/// SOAP contract of RoleService2 (basicHttpBinding): the same operations.
	/// </summary>
	[ServiceContract]
	public interface IRoleService2
	{
		/// <summary>
		/// No WebInvoke attributes here, so the binding's SOAP format applies; operation names give
		/// the default SOAP actions and parameter names the element names, so renames break
		/// clients.
		/// </summary>
		[OperationContract]
		RoleSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// Not marked IsOneWay, so void still means a reply message and faults returned to the
		/// caller.
		/// </summary>
		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, RoleSet set, Role[] entities);

		[OperationContract]
		ChangeOpResults<RoleUpdateResult> AddOrUpdateEntities(CallContext cntx, RoleSet set, Role[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, RoleSet set, Role[] entities);

		[OperationContract]
		RolePageBlock NextPageBlock(CallContext cntx, RoleSet set, QueryExpresion qexpr, Role prevlast);

		[OperationContract]
		IEnumerable<Role> GetPageItems(CallContext cntx, RoleSet set, QueryExpresion qexpr, Role prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, RoleSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<Role> QueryDatabase(CallContext cntx, RoleSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<Role> QueryDatabaseLimited(CallContext cntx, RoleSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, RoleSet set, RoleSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, RoleSet set, RoleSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<Role> ConstraintQuery(CallContext cntx, RoleSet set, RoleSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<Role> ConstraintQueryLimited(CallContext cntx, RoleSet set, RoleSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		RoleSetConstraintsColl QuerySetConstraints(CallContext cntx, RoleSet set, QueryExpresion qexpr, int max, string nextId);

		/// <summary>
		/// The operation name MaterializeApplication_Ref, underscore included, is the final part of
		/// its default SOAP action.
		/// </summary>
		[OperationContract]
		Application_ MaterializeApplication_Ref(CallContext cntx, Role entity);

		[OperationContract]
		Role MaterializeUpperRef(CallContext cntx, Role entity);

		[OperationContract]
		RoleSet MaterializeRoles(CallContext cntx, Role entity);

		[OperationContract]
		IEnumerable<Role> MaterializeAllRoles(CallContext cntx, Role entity);

		[OperationContract]
		UserGroupAdminRoleSet MaterializeUserGroupAdminRoles(CallContext cntx, Role entity);

		[OperationContract]
		IEnumerable<UserGroupAdminRole> MaterializeAllUserGroupAdminRoles(CallContext cntx, Role entity);

		[OperationContract]
		UsersInRoleSet MaterializeUsersInRoles(CallContext cntx, Role entity);

		[OperationContract]
		IEnumerable<UsersInRole> MaterializeAllUsersInRoles(CallContext cntx, Role entity);

		[OperationContract]
		UsersRoleHistorySet MaterializeUsersRoleHistorys(CallContext cntx, Role entity);

		[OperationContract]
		IEnumerable<UsersRoleHistory> MaterializeAllUsersRoleHistorys(CallContext cntx, Role entity);

		/// <summary>
		/// Under SOAP the int key becomes an element named _ID inside the request wrapper.
		/// </summary>
		[OperationContract]
		Role LoadEntityByKey(CallContext cntx, int _ID);

		[OperationContract]
		Role LoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<Role> LoadEntityByNature(CallContext cntx, int _ID);

		/// <summary>
		/// The description calls take only the int key and, for the update, a string named data,
		/// matching the REST contract.
		/// </summary>
		[OperationContract]
		string LoadEntityDescription(CallContext cntx, int _ID);

		[OperationContract]
		void UpdateEntityDescription(CallContext cntx, int _ID, string data);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		/// <summary>
		/// Last operation of the SOAP contract; the list has to match IRoleService entry for entry,
		/// since the types are not linked.
		/// </summary>
		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
