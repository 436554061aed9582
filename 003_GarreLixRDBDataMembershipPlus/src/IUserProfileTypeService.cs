/*
 * Declares two WCF service contracts with matching UserProfileType operations. One exposes each
 * operation as an HTTP POST with JSON bodies, and the other exposes the same signatures as SOAP
 * operations. Every operation takes a CallContext first. The remaining parameters are a set
 * descriptor, entities, a query expression, an Int32 key or three string values. The signatures of
 * the two interfaces match one for one, so edits to one contract should be copied to the other to
 * keep both endpoints aligned.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// REST contract of UserProfileTypeService (webHttpBinding): the public operations of UserProfileTypeServiceImpl,
	/// each a POST with a wrapped JSON body.
	/// </summary>
	[ServiceContract]
	public interface IUserProfileTypeService
	{
		/// <summary>
		/// No UriTemplate is set, so each operation here answers at the endpoint address followed
		/// by "/" and the method name. The wrapped style turns the parameters into JSON members
		/// named after them, for example {"cntx": {...}, "filter": "..."}. The result comes back
		/// under "GetSetInfoResult". Renaming a method or a parameter changes the wire format.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserProfileTypeSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// OperationContract leaves IsOneWay false, so the caller of this void operation still
		/// waits for the HTTP reply.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void EnqueueNewOrUpdateEntities(CallContext cntx, UserProfileTypeSet set, UserProfileType[] entities);

		/// <summary>
		/// The request is the same as for EnqueueNewOrUpdateEntities: "cntx", "set" and an
		/// "entities" array. The reply carries a ChangeOpResults of UserProfileTypeUpdateResult.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ChangeOpResults<UserProfileTypeUpdateResult> AddOrUpdateEntities(CallContext cntx, UserProfileTypeSet set, UserProfileType[] entities);

		/// <summary>
		/// The request has the same three members as the write operations above, and the reply is
		/// an OperationResults.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		OperationResults DeleteEntities(CallContext cntx, UserProfileTypeSet set, UserProfileType[] entities);

		/// <summary>
		/// NextPageBlock and GetPageItems share their parameter list and differ only in what they
		/// return. prevlast travels as a full serialized UserProfileType.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserProfileTypePageBlock NextPageBlock(CallContext cntx, UserProfileTypeSet set, QueryExpresion qexpr, UserProfileType prevlast);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserProfileType> GetPageItems(CallContext cntx, UserProfileTypeSet set, QueryExpresion qexpr, UserProfileType prevlast);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long QueryEntityCount(CallContext cntx, UserProfileTypeSet set, QueryExpresion qexpr);

		/// <summary>
		/// An IEnumerable result is serialized as a JSON array inside the wrapper member.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserProfileType> QueryDatabase(CallContext cntx, UserProfileTypeSet set, QueryExpresion qexpr);

		/// <summary>
		/// This variant cannot overload QueryDatabase, because WCF requires operation names to be
		/// unique within a contract. maxRecords must be a JSON number that fits in Int32.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserProfileType> QueryDatabaseLimited(CallContext cntx, UserProfileTypeSet set, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// The entity is sent whole. The Set form returns a UserProfileSet, and the All form below
		/// returns UserProfile items as an array.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserProfileSet MaterializeUserProfiles(CallContext cntx, UserProfileType entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserProfile> MaterializeAllUserProfiles(CallContext cntx, UserProfileType entity);

		/// <summary>
		/// Int32 is the same type as int, so this key is sent as a plain JSON number, for example
		/// {"cntx": {...}, "_ID": 3}.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserProfileType LoadEntityByKey(CallContext cntx, Int32 _ID);

		/// <summary>
		/// Both set arrays are sent as JSON arrays under their parameter names, excludedSets and
		/// futherDrillSets.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserProfileType LoadEntityGraphRecurs(CallContext cntx, Int32 _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		/// <summary>
		/// Unlike the int-keyed lookups, this operation takes three strings. A request looks like
		/// {"cntx": {...}, "_ClrType": "...", "_SerializationProvider": "...", "_SerializeType":
		/// "..."}. The result is a List, serialized as a JSON array.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		List<UserProfileType> LoadEntityByNature(CallContext cntx, string _ClrType, string _SerializationProvider, string _SerializeType);

		/// <summary>
		/// GetNextSorterOps takes a JSON array of QToken values, GetNextFilterOps takes a query
		/// expression plus a string, and both return TokenOptions.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}

	/// <summary>
	/// SOAP contract of UserProfileTypeService2 (basicHttpBinding): the same operations.
	/// </summary>
	[ServiceContract]
	public interface IUserProfileTypeService2
	{
		/// <summary>
		/// Without WebInvoke these are SOAP operations. No Namespace or Name is set on the
		/// ServiceContract, so each action is derived from WCF's default namespace, this
		/// interface's name and the method name. Renaming the interface or a method changes every
		/// affected action.
		/// </summary>
		[OperationContract]
		UserProfileTypeSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// Void does not mean one-way here; the SOAP caller still receives a reply message.
		/// </summary>
		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, UserProfileTypeSet set, UserProfileType[] entities);

		[OperationContract]
		ChangeOpResults<UserProfileTypeUpdateResult> AddOrUpdateEntities(CallContext cntx, UserProfileTypeSet set, UserProfileType[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, UserProfileTypeSet set, UserProfileType[] entities);

		[OperationContract]
		UserProfileTypePageBlock NextPageBlock(CallContext cntx, UserProfileTypeSet set, QueryExpresion qexpr, UserProfileType prevlast);

		[OperationContract]
		IEnumerable<UserProfileType> GetPageItems(CallContext cntx, UserProfileTypeSet set, QueryExpresion qexpr, UserProfileType prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, UserProfileTypeSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserProfileType> QueryDatabase(CallContext cntx, UserProfileTypeSet set, QueryExpresion qexpr);

		/// <summary>
		/// The name must stay distinct from QueryDatabase, for the same uniqueness rule as in the
		/// JSON contract.
		/// </summary>
		[OperationContract]
		IEnumerable<UserProfileType> QueryDatabaseLimited(CallContext cntx, UserProfileTypeSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		UserProfileSet MaterializeUserProfiles(CallContext cntx, UserProfileType entity);

		[OperationContract]
		IEnumerable<UserProfile> MaterializeAllUserProfiles(CallContext cntx, UserProfileType entity);

		[OperationContract]
		UserProfileType LoadEntityByKey(CallContext cntx, Int32 _ID);

		[OperationContract]
		UserProfileType LoadEntityGraphRecurs(CallContext cntx, Int32 _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		/// <summary>
		/// Each of the three strings becomes a body element named after its parameter, so renaming
		/// any of them breaks existing SOAP clients.
		/// </summary>
		[OperationContract]
		List<UserProfileType> LoadEntityByNature(CallContext cntx, string _ClrType, string _SerializationProvider, string _SerializeType);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
