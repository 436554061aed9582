/*
 * Declares the JSON and SOAP WCF contracts for MemberNotificationType entities, keyed by an int
 * _ID. Their query operations take only a set and a QueryExpresion, with no constraint argument.
 * Their one navigation leads to MemberNotification, returned either as a MemberNotificationSet or
 * as a sequence. Each call stands alone. Method and parameter names serve as wire names, because
 * no UriTemplate, Name or Namespace is given.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// REST contract of MemberNotificationTypeService (webHttpBinding): the public operations of MemberNotificationTypeServiceImpl,
	/// each a POST with a wrapped JSON body.
	/// </summary>
	[ServiceContract]
	public interface IMemberNotificationTypeService
	{
		/// <summary>
		/// The wrapped JSON request has the members cntx and filter, and the reply is wrapped in a
		/// member named after the operation with a Result suffix.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		MemberNotificationTypeSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// Returns void without being one-way, so the client still receives an empty reply or a
		/// fault. AddOrUpdateEntities below returns a ChangeOpResults for the same inputs.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void EnqueueNewOrUpdateEntities(CallContext cntx, MemberNotificationTypeSet set, MemberNotificationType[] entities);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ChangeOpResults<MemberNotificationTypeUpdateResult> AddOrUpdateEntities(CallContext cntx, MemberNotificationTypeSet set, MemberNotificationType[] entities);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		OperationResults DeleteEntities(CallContext cntx, MemberNotificationTypeSet set, MemberNotificationType[] entities);

		/// <summary>
		/// prevlast is a whole MemberNotificationType in the body, not its key. GetPageItems takes
		/// the same arguments and returns a plain sequence instead of a page block.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		MemberNotificationTypePageBlock NextPageBlock(CallContext cntx, MemberNotificationTypeSet set, QueryExpresion qexpr, MemberNotificationType prevlast);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<MemberNotificationType> GetPageItems(CallContext cntx, MemberNotificationTypeSet set, QueryExpresion qexpr, MemberNotificationType prevlast);

		/// <summary>
		/// The count comes back as a long.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long QueryEntityCount(CallContext cntx, MemberNotificationTypeSet set, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<MemberNotificationType> QueryDatabase(CallContext cntx, MemberNotificationTypeSet set, QueryExpresion qexpr);

		/// <summary>
		/// maxRecords is an int member of the request object; QueryDatabase takes the same
		/// parameters without it.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<MemberNotificationType> QueryDatabaseLimited(CallContext cntx, MemberNotificationTypeSet set, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// Returns the related notifications as a MemberNotificationSet for the
		/// MemberNotificationType passed whole in the body.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		MemberNotificationSet MaterializeMemberNotifications(CallContext cntx, MemberNotificationType entity);

		/// <summary>
		/// Returns those notifications as a sequence instead, which the serializer enumerates while
		/// writing the reply.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<MemberNotification> MaterializeAllMemberNotifications(CallContext cntx, MemberNotificationType entity);

		/// <summary>
		/// The key is an int _ID, so in JSON it is sent as a number.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		MemberNotificationType LoadEntityByKey(CallContext cntx, int _ID);

		/// <summary>
		/// Takes the int key, then the EntitySetType and EntitySetRelation arrays; futherDrillSets
		/// keeps that spelling on the wire.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		MemberNotificationType LoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		/// <summary>
		/// Takes the same key as LoadEntityByKey but returns a List of MemberNotificationType.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		List<MemberNotificationType> LoadEntityByNature(CallContext cntx, int _ID);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		/// <summary>
		/// Takes the current QueryExpresion and a token string, tkstr, but no set.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}

	/// <summary>
	/// SOAP contract of MemberNotificationTypeService2 (basicHttpBinding): the same operations.
	/// </summary>
	[ServiceContract]
	public interface IMemberNotificationTypeService2
	{
		/// <summary>
		/// Without WebInvoke these are SOAP operations, and their default actions come from the
		/// contract name IMemberNotificationTypeService2 and each method name.
		/// </summary>
		[OperationContract]
		MemberNotificationTypeSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, MemberNotificationTypeSet set, MemberNotificationType[] entities);

		[OperationContract]
		ChangeOpResults<MemberNotificationTypeUpdateResult> AddOrUpdateEntities(CallContext cntx, MemberNotificationTypeSet set, MemberNotificationType[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, MemberNotificationTypeSet set, MemberNotificationType[] entities);

		[OperationContract]
		MemberNotificationTypePageBlock NextPageBlock(CallContext cntx, MemberNotificationTypeSet set, QueryExpresion qexpr, MemberNotificationType prevlast);

		[OperationContract]
		IEnumerable<MemberNotificationType> GetPageItems(CallContext cntx, MemberNotificationTypeSet set, QueryExpresion qexpr, MemberNotificationType prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, MemberNotificationTypeSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<MemberNotificationType> QueryDatabase(CallContext cntx, MemberNotificationTypeSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<MemberNotificationType> QueryDatabaseLimited(CallContext cntx, MemberNotificationTypeSet set, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// Both materializers appear here too, each taking the whole MemberNotificationType as a
		/// message element.
		/// </summary>
		[OperationContract]
		MemberNotificationSet MaterializeMemberNotifications(CallContext cntx, MemberNotificationType entity);

		[OperationContract]
		IEnumerable<MemberNotification> MaterializeAllMemberNotifications(CallContext cntx, MemberNotificationType entity);

		[OperationContract]
		MemberNotificationType LoadEntityByKey(CallContext cntx, int _ID);

		[OperationContract]
		MemberNotificationType LoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<MemberNotificationType> LoadEntityByNature(CallContext cntx, int _ID);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		/// <summary>
		/// No base type links this interface to IMemberNotificationTypeService, so the signatures
		/// must be kept in step by hand.
		/// </summary>
		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
