/*
 * Declares two WCF service contracts with matching UserGroupType operations. The first binds each
 * operation to an HTTP POST whose request and response bodies are JSON. The second declares the
 * same signatures as plain SOAP operations. Every operation takes a CallContext first, followed by
 * a set descriptor, entities, a query expression or an int key. Because the two interfaces mirror
 * each other, a signature changed in one should be changed in the other so that both endpoints
 * keep offering the same calls.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// REST contract of UserGroupTypeService (webHttpBinding): the public operations of UserGroupTypeServiceImpl,
	/// each a POST with a wrapped JSON body.
	/// </summary>
	[ServiceContract]
	public interface IUserGroupTypeService
	{
		/// <summary>
		/// No UriTemplate is given, so WCF addresses each operation of this interface at the
		/// endpoint address plus "/" plus the method name, for example ".../GetSetInfo". With the
		/// wrapped body style the request is a JSON object whose members are named after the
		/// parameters, here {"cntx": {...}, "filter": "..."}. The reply is wrapped the same way, as
		/// {"GetSetInfoResult": {...}}. Renaming a method or a parameter therefore changes what
		/// every JSON client must send.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserGroupTypeSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// A void return does not make this operation one-way, because OperationContract leaves
		/// IsOneWay false. The HTTP caller still waits for the reply. The request object carries
		/// three members, "cntx", "set" and "entities", and the last of these is a JSON array.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void EnqueueNewOrUpdateEntities(CallContext cntx, UserGroupTypeSet set, UserGroupType[] entities);

		/// <summary>
		/// This operation takes the same three wrapped members as the enqueue call. Unlike that
		/// call, it returns a ChangeOpResults of UserGroupTypeUpdateResult inside
		/// "AddOrUpdateEntitiesResult", so the caller gets a result value back instead of an empty
		/// reply.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ChangeOpResults<UserGroupTypeUpdateResult> AddOrUpdateEntities(CallContext cntx, UserGroupTypeSet set, UserGroupType[] entities);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		OperationResults DeleteEntities(CallContext cntx, UserGroupTypeSet set, UserGroupType[] entities);

		/// <summary>
		/// NextPageBlock and GetPageItems take identical parameters and differ only in their return
		/// type. prevlast is a whole UserGroupType serialized into the body, not a key.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserGroupTypePageBlock NextPageBlock(CallContext cntx, UserGroupTypeSet set, QueryExpresion qexpr, UserGroupType prevlast);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserGroupType> GetPageItems(CallContext cntx, UserGroupTypeSet set, QueryExpresion qexpr, UserGroupType prevlast);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long QueryEntityCount(CallContext cntx, UserGroupTypeSet set, QueryExpresion qexpr);

		/// <summary>
		/// WCF does not allow two operations with the same name in one contract, so the capped
		/// query needs its own method name rather than an overload of QueryDatabase.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserGroupType> QueryDatabase(CallContext cntx, UserGroupTypeSet set, QueryExpresion qexpr);

		/// <summary>
		/// maxRecords must arrive as a JSON number within the Int32 range, or the request cannot be
		/// deserialized into the parameter.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserGroupType> QueryDatabaseLimited(CallContext cntx, UserGroupTypeSet set, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// This operation and the next both receive the UserGroupType entity whole rather than by
		/// key. One returns a UserGroupSet and the other returns UserGroup items as an array.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserGroupSet MaterializeUserGroups(CallContext cntx, UserGroupType entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserGroup> MaterializeAllUserGroups(CallContext cntx, UserGroupType entity);

		/// <summary>
		/// The key for this type is an int, so a request looks like {"cntx": {...}, "_ID": 7}. The
		/// leading underscore is part of the member name.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserGroupType LoadEntityByKey(CallContext cntx, int _ID);

		/// <summary>
		/// excludedSets and futherDrillSets are arrays, and each is sent as a JSON array member
		/// named exactly as its parameter.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserGroupType LoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		/// <summary>
		/// This operation takes the same int _ID as LoadEntityByKey, but it returns a List, which
		/// travels as a JSON array.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		List<UserGroupType> LoadEntityByNature(CallContext cntx, int _ID);

		/// <summary>
		/// The sorters list is a JSON array of QToken values. GetNextFilterOps below instead takes
		/// a QueryExpresion and a string, and both operations return TokenOptions.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}

	/// <summary>
	/// SOAP contract of UserGroupTypeService2 (basicHttpBinding): the same operations.
	/// </summary>
	[ServiceContract]
	public interface IUserGroupTypeService2
	{
		/// <summary>
		/// These operations carry no WebInvoke, so they are SOAP operations. The ServiceContract
		/// sets no Namespace or Name, so WCF builds each SOAP action from its default namespace,
		/// the interface name and the method name. Renaming IUserGroupTypeService2 or any method
		/// here changes the actions that clients must send.
		/// </summary>
		[OperationContract]
		UserGroupTypeSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// As in the JSON contract, void still means request-reply here, not IsOneWay.
		/// </summary>
		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, UserGroupTypeSet set, UserGroupType[] entities);

		[OperationContract]
		ChangeOpResults<UserGroupTypeUpdateResult> AddOrUpdateEntities(CallContext cntx, UserGroupTypeSet set, UserGroupType[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, UserGroupTypeSet set, UserGroupType[] entities);

		[OperationContract]
		UserGroupTypePageBlock NextPageBlock(CallContext cntx, UserGroupTypeSet set, QueryExpresion qexpr, UserGroupType prevlast);

		[OperationContract]
		IEnumerable<UserGroupType> GetPageItems(CallContext cntx, UserGroupTypeSet set, QueryExpresion qexpr, UserGroupType prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, UserGroupTypeSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserGroupType> QueryDatabase(CallContext cntx, UserGroupTypeSet set, QueryExpresion qexpr);

		/// <summary>
		/// The same rule applies as in the JSON contract: operation names must be unique within a
		/// contract, so this variant cannot be an overload of QueryDatabase.
		/// </summary>
		[OperationContract]
		IEnumerable<UserGroupType> QueryDatabaseLimited(CallContext cntx, UserGroupTypeSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		UserGroupSet MaterializeUserGroups(CallContext cntx, UserGroupType entity);

		[OperationContract]
		IEnumerable<UserGroup> MaterializeAllUserGroups(CallContext cntx, UserGroupType entity);

		/// <summary>
		/// In the SOAP body each parameter becomes a child element named after the parameter, so
		/// "_ID" keeps its underscore on the wire as well.
		/// </summary>
		[OperationContract]
		UserGroupType LoadEntityByKey(CallContext cntx, int _ID);

		[OperationContract]
		UserGroupType LoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<UserGroupType> LoadEntityByNature(CallContext cntx, int _ID);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
