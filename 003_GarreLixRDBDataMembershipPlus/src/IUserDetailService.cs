/*
 * Declares the REST and SOAP WCF contracts for UserDetail entities, which are keyed by a string
 * _ID. Besides set information, batch writes, paged and counted queries and token options, the
 * contracts add constraint queries driven by UserDetailSetConstraints and calls that load the
 * referenced Application_ and User for an entity. They also add lookup by application and user
 * IDs, plus separate calls that read and write a description string and a photo held as bytes with
 * its MIME type and last-modified time. The System using is needed only for the DateTime parameter
 * of UpdateEntityPhoto.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// REST contract of UserDetailService (webHttpBinding): the public operations of UserDetailServiceImpl,
	/// each a POST with a wrapped JSON body.
	/// </summary>
	[ServiceContract]
	public interface IUserDetailService
	{
		/// <summary>
		/// Each POST here is routed by method name because no UriTemplate is given. The reply comes
		/// wrapped, as in {"GetSetInfoResult": {...}}, and each parameter name becomes a JSON
		/// member name.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserDetailSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void EnqueueNewOrUpdateEntities(CallContext cntx, UserDetailSet set, UserDetail[] entities);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ChangeOpResults<UserDetailUpdateResult> AddOrUpdateEntities(CallContext cntx, UserDetailSet set, UserDetail[] entities);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		OperationResults DeleteEntities(CallContext cntx, UserDetailSet set, UserDetail[] entities);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserDetailPageBlock NextPageBlock(CallContext cntx, UserDetailSet set, QueryExpresion qexpr, UserDetail prevlast);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserDetail> GetPageItems(CallContext cntx, UserDetailSet set, QueryExpresion qexpr, UserDetail prevlast);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long QueryEntityCount(CallContext cntx, UserDetailSet set, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserDetail> QueryDatabase(CallContext cntx, UserDetailSet set, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserDetail> QueryDatabaseLimited(CallContext cntx, UserDetailSet set, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// This call takes a single UserDetailSetConstraints together with the QueryExpresion.
		/// ConstraintsFindMatches, next, takes an array of them and returns an array of
		/// ConstraintsPtr, so one request can carry several constraint sets.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long ConstraintQueryEntityCount(CallContext cntx, UserDetailSet set, UserDetailSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, UserDetailSet set, UserDetailSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserDetail> ConstraintQuery(CallContext cntx, UserDetailSet set, UserDetailSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<UserDetail> ConstraintQueryLimited(CallContext cntx, UserDetailSet set, UserDetailSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// max is an int and nextId is a string, both sent as JSON members next to qexpr. The
		/// contract sets no range or format for either.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserDetailSetConstraintsColl QuerySetConstraints(CallContext cntx, UserDetailSet set, QueryExpresion qexpr, int max, string nextId);

		/// <summary>
		/// The request carries a full UserDetail. The reply is a single Application_ object under
		/// MaterializeApplication_RefResult, or JSON null if the implementation returns null.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		Application_ MaterializeApplication_Ref(CallContext cntx, UserDetail entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		User MaterializeUserRef(CallContext cntx, UserDetail entity);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserDetail LoadEntityByKey(CallContext cntx, string _ID);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserDetail LoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		/// <summary>
		/// This lookup takes two string IDs, _ApplicationID and _UserID, while LoadEntityByKey
		/// takes only _ID. The result is a List sent as a JSON array, so it can hold zero, one or
		/// several entities.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		List<UserDetail> LoadEntityByNature(CallContext cntx, string _ApplicationID, string _UserID);

		/// <summary>
		/// The description travels as a plain string rather than inside a UserDetail. It can
		/// therefore be read, or written through UpdateEntityDescription, without sending the rest
		/// of the entity.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		string LoadEntityDescription(CallContext cntx, string _ID);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void UpdateEntityDescription(CallContext cntx, string _ID, string data);

		/// <summary>
		/// The JSON serializer writes a byte[] reply as an array of numbers, one per byte, so a
		/// photo of n bytes becomes a JSON array of n numbers. The SOAP contract below carries the
		/// same bytes as base64 text instead.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		byte[] LoadEntityPhoto(CallContext cntx, string _ID);

		/// <summary>
		/// _PhotoLastModified is a nullable DateTime, so JSON null is accepted for it. A non-null
		/// value must use the JSON serializer's Date(...) string form. The bytes in data arrive as
		/// a JSON array of numbers, just as LoadEntityPhoto returns them.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void UpdateEntityPhoto(CallContext cntx, string _ID, DateTime? _PhotoLastModified, string _PhotoMime, byte[] data);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		/// <summary>
		/// GetNextFilterOps receives the current QueryExpresion along with tkstr, whereas
		/// GetNextSorterOps receives only the list of QToken sorters.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}

	/// <summary>
	/// SOAP contract of UserDetailService2 (basicHttpBinding): the same operations.
	/// </summary>
	[ServiceContract]
	public interface IUserDetailService2
	{
		/// <summary>
		/// These SOAP operations are dispatched by an action built from the default namespace, the
		/// interface name IUserDetailService2 and the method name. That action differs from the
		/// REST contract's, even though the signatures match.
		/// </summary>
		[OperationContract]
		UserDetailSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, UserDetailSet set, UserDetail[] entities);

		[OperationContract]
		ChangeOpResults<UserDetailUpdateResult> AddOrUpdateEntities(CallContext cntx, UserDetailSet set, UserDetail[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, UserDetailSet set, UserDetail[] entities);

		[OperationContract]
		UserDetailPageBlock NextPageBlock(CallContext cntx, UserDetailSet set, QueryExpresion qexpr, UserDetail prevlast);

		[OperationContract]
		IEnumerable<UserDetail> GetPageItems(CallContext cntx, UserDetailSet set, QueryExpresion qexpr, UserDetail prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, UserDetailSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserDetail> QueryDatabase(CallContext cntx, UserDetailSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserDetail> QueryDatabaseLimited(CallContext cntx, UserDetailSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, UserDetailSet set, UserDetailSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, UserDetailSet set, UserDetailSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserDetail> ConstraintQuery(CallContext cntx, UserDetailSet set, UserDetailSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserDetail> ConstraintQueryLimited(CallContext cntx, UserDetailSet set, UserDetailSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		UserDetailSetConstraintsColl QuerySetConstraints(CallContext cntx, UserDetailSet set, QueryExpresion qexpr, int max, string nextId);

		[OperationContract]
		Application_ MaterializeApplication_Ref(CallContext cntx, UserDetail entity);

		[OperationContract]
		User MaterializeUserRef(CallContext cntx, UserDetail entity);

		[OperationContract]
		UserDetail LoadEntityByKey(CallContext cntx, string _ID);

		[OperationContract]
		UserDetail LoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<UserDetail> LoadEntityByNature(CallContext cntx, string _ApplicationID, string _UserID);

		[OperationContract]
		string LoadEntityDescription(CallContext cntx, string _ID);

		[OperationContract]
		void UpdateEntityDescription(CallContext cntx, string _ID, string data);

		[OperationContract]
		byte[] LoadEntityPhoto(CallContext cntx, string _ID);

		/// <summary>
		/// In SOAP the data parameter travels as base64 text in one message element, so the whole
		/// photo is held in a single request. Its size is bounded by the message limits of the
		/// endpoint's binding.
		/// </summary>
		[OperationContract]
		void UpdateEntityPhoto(CallContext cntx, string _ID, DateTime? _PhotoLastModified, string _PhotoMime, byte[] data);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
