/*
 * Declares two WCF service contracts over UsersInRole records with the same operations in the same
 * order. The first exposes each operation as a JSON POST; the second uses plain operation
 * contracts. Every operation takes a CallContext first. Most then take a UsersInRoleSet, so a
 * client gets a set from GetSetInfo and passes it back to the query, paging, count and change
 * operations. The two interfaces declare identical signatures, so one class implementing both can
 * serve both endpoints with a single set of public methods.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// REST contract of UsersInRoleService (webHttpBinding): the public operations of UsersInRoleServiceImpl,
	/// each a POST with a wrapped JSON body.
	/// </summary>
	[ServiceContract]
	public interface IUsersInRoleService
	{
		/// <summary>
		/// With the wrapped body style, the JSON request is an object whose members are named after
		/// the parameters (here cntx and filter). The result comes back inside a member named after
		/// the operation plus "Result", such as GetSetInfoResult. The same applies to every
		/// operation in this interface.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UsersInRoleSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// Returns nothing, so the caller learns no per-entity outcome. AddOrUpdateEntities is the
		/// operation that returns ChangeOpResults when the outcome matters.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void EnqueueNewOrUpdateEntities(CallContext cntx, UsersInRoleSet set, UsersInRole[] entities);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ChangeOpResults<UsersInRoleUpdateResult> AddOrUpdateEntities(CallContext cntx, UsersInRoleSet set, UsersInRole[] entities);

		/// <summary>
		/// Takes whole entities rather than bare keys and reports through OperationResults.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		OperationResults DeleteEntities(CallContext cntx, UsersInRoleSet set, UsersInRole[] entities);

		/// <summary>
		/// The paging position is given by prevlast, the last entity the caller already holds,
		/// rather than by a page number. In the same-named methods of the services below, a null
		/// prevlast marks the first request.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UsersInRolePageBlock NextPageBlock(CallContext cntx, UsersInRoleSet set, QueryExpresion qexpr, UsersInRole prevlast);

		/// <summary>
		/// Takes the same cursor inputs as NextPageBlock, but returns the entities of one page
		/// instead of a page block.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UsersInRole> GetPageItems(CallContext cntx, UsersInRoleSet set, QueryExpresion qexpr, UsersInRole prevlast);

		/// <summary>
		/// Counts what QueryDatabase would return for the same set and qexpr.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long QueryEntityCount(CallContext cntx, UsersInRoleSet set, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UsersInRole> QueryDatabase(CallContext cntx, UsersInRoleSet set, QueryExpresion qexpr);

		/// <summary>
		/// maxRecords bounds the result, which QueryDatabase does not.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UsersInRole> QueryDatabaseLimited(CallContext cntx, UsersInRoleSet set, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// The constraints narrow the query further. This count pairs with ConstraintQuery in the
		/// same way that QueryEntityCount pairs with QueryDatabase.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long ConstraintQueryEntityCount(CallContext cntx, UsersInRoleSet set, UsersInRoleSetConstraints constraints, QueryExpresion qexpr);

		/// <summary>
		/// Evaluates several constraint sets against one query in a single call and returns
		/// ConstraintsPtr entries.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, UsersInRoleSet set, UsersInRoleSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UsersInRole> ConstraintQuery(CallContext cntx, UsersInRoleSet set, UsersInRoleSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UsersInRole> ConstraintQueryLimited(CallContext cntx, UsersInRoleSet set, UsersInRoleSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// max and nextId allow paged results. In the MemberNotification service below, an empty
		/// nextId starts a new grouping, and a later call passes the id returned with the previous
		/// page.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UsersInRoleSetConstraintsColl QuerySetConstraints(CallContext cntx, UsersInRoleSet set, QueryExpresion qexpr, int max, string nextId);

		/// <summary>
		/// Each Materialize operation takes a whole UsersInRole and returns the one related record
		/// it refers to. Two of them return a User, so the entity refers to User twice.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		Role MaterializeRoleRef(CallContext cntx, UsersInRole entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		User MaterializeUser_AdminID(CallContext cntx, UsersInRole entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		User MaterializeUser_UserID(CallContext cntx, UsersInRole entity);

		/// <summary>
		/// The key has two parts, an int _RoleID and a string _UserID, and both are needed to name
		/// one record.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UsersInRole LoadEntityByKey(CallContext cntx, int _RoleID, string _UserID);

		/// <summary>
		/// excludedSets and futherDrillSets steer which related sets are loaded together with the
		/// entity.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UsersInRole LoadEntityGraphRecurs(CallContext cntx, int _RoleID, string _UserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		/// <summary>
		/// Takes the same key as LoadEntityByKey but returns a List.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		List<UsersInRole> LoadEntityByNature(CallContext cntx, int _RoleID, string _UserID);

		/// <summary>
		/// Supports building a sort step by step: given the sorter tokens chosen so far, it returns
		/// the options that may follow.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		/// <summary>
		/// Given the query so far and a token string tkstr, returns the filter options that may
		/// come next.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}

	/// <summary>
	/// SOAP contract of UsersInRoleService2 (basicHttpBinding): the same operations.
	/// </summary>
	[ServiceContract]
	public interface IUsersInRoleService2
	{
		/// <summary>
		/// There is no WebInvoke here, so these operations use WCF's default message form. Names,
		/// parameter types and order must stay identical to IUsersInRoleService, or one class can
		/// no longer implement both interfaces with one method set.
		/// </summary>
		[OperationContract]
		UsersInRoleSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, UsersInRoleSet set, UsersInRole[] entities);

		[OperationContract]
		ChangeOpResults<UsersInRoleUpdateResult> AddOrUpdateEntities(CallContext cntx, UsersInRoleSet set, UsersInRole[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, UsersInRoleSet set, UsersInRole[] entities);

		[OperationContract]
		UsersInRolePageBlock NextPageBlock(CallContext cntx, UsersInRoleSet set, QueryExpresion qexpr, UsersInRole prevlast);

		[OperationContract]
		IEnumerable<UsersInRole> GetPageItems(CallContext cntx, UsersInRoleSet set, QueryExpresion qexpr, UsersInRole prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, UsersInRoleSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UsersInRole> QueryDatabase(CallContext cntx, UsersInRoleSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UsersInRole> QueryDatabaseLimited(CallContext cntx, UsersInRoleSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, UsersInRoleSet set, UsersInRoleSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, UsersInRoleSet set, UsersInRoleSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UsersInRole> ConstraintQuery(CallContext cntx, UsersInRoleSet set, UsersInRoleSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UsersInRole> ConstraintQueryLimited(CallContext cntx, UsersInRoleSet set, UsersInRoleSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		UsersInRoleSetConstraintsColl QuerySetConstraints(CallContext cntx, UsersInRoleSet set, QueryExpresion qexpr, int max, string nextId);

		[OperationContract]
		Role MaterializeRoleRef(CallContext cntx, UsersInRole entity);

		[OperationContract]
		User MaterializeUser_AdminID(CallContext cntx, UsersInRole entity);

		[OperationContract]
		User MaterializeUser_UserID(CallContext cntx, UsersInRole entity);

		[OperationContract]
		UsersInRole LoadEntityByKey(CallContext cntx, int _RoleID, string _UserID);

		[OperationContract]
		UsersInRole LoadEntityGraphRecurs(CallContext cntx, int _RoleID, string _UserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<UsersInRole> LoadEntityByNature(CallContext cntx, int _RoleID, string _UserID);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
