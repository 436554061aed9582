/*
 * Declares the JSON and SOAP WCF contracts for MemberCallback entities, both listing matching
 * operations and signatures. A MemberCallback is addressed by a four-part string key, which the
 * three Load operations take in this order: channel, hub, application and user IDs. Besides the
 * usual change, paging and query operations, the constraint operations narrow a set with
 * MemberCallbackSetConstraints in addition to a QueryExpresion. String in this file is
 * System.String, brought in by the using System line, and is the same type as string. Each call
 * stands alone; nothing in the contracts carries state from one operation to the next.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// REST contract of MemberCallbackService (webHttpBinding): the public operations of MemberCallbackServiceImpl,
	/// each a POST with a wrapped JSON body.
	/// </summary>
	[ServiceContract]
	public interface IMemberCallbackService
	{
		/// <summary>
		/// Under the Wrapped body style the request JSON has the members cntx and filter. The reply
		/// wraps the MemberCallbackSet in a member named after the operation with a Result suffix.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		MemberCallbackSet GetSetInfo(CallContext cntx, String filter);

		/// <summary>
		/// IsOneWay keeps its default of false, so the client still blocks for an empty reply and
		/// receives any fault, even though the operation returns void.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		void EnqueueNewOrUpdateEntities(CallContext cntx, MemberCallbackSet set, MemberCallback[] entities);

		/// <summary>
		/// Returns a ChangeOpResults closed over MemberCallbackUpdateResult, so unlike
		/// EnqueueNewOrUpdateEntities the caller gets a result object back.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ChangeOpResults<MemberCallbackUpdateResult> AddOrUpdateEntities(CallContext cntx, MemberCallbackSet set, MemberCallback[] entities);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		OperationResults DeleteEntities(CallContext cntx, MemberCallbackSet set, MemberCallback[] entities);

		/// <summary>
		/// prevlast carries a whole MemberCallback in the request body rather than its key.
		/// GetPageItems takes the same parameters and returns a plain sequence instead of a page
		/// block.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		MemberCallbackPageBlock NextPageBlock(CallContext cntx, MemberCallbackSet set, QueryExpresion qexpr, MemberCallback prevlast);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<MemberCallback> GetPageItems(CallContext cntx, MemberCallbackSet set, QueryExpresion qexpr, MemberCallback prevlast);

		/// <summary>
		/// The count is returned as a long; ConstraintQueryEntityCount below returns the same type
		/// for a constrained set.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long QueryEntityCount(CallContext cntx, MemberCallbackSet set, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<MemberCallback> QueryDatabase(CallContext cntx, MemberCallbackSet set, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<MemberCallback> QueryDatabaseLimited(CallContext cntx, MemberCallbackSet set, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// The constraint variants mirror QueryEntityCount, QueryDatabase and QueryDatabaseLimited,
		/// with one MemberCallbackSetConstraints argument placed between set and qexpr. In the
		/// wrapped JSON body it binds by its name, constraints, not by position.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		long ConstraintQueryEntityCount(CallContext cntx, MemberCallbackSet set, MemberCallbackSetConstraints constraints, QueryExpresion qexpr);

		/// <summary>
		/// Takes an array of constraint sets, cnstSets, and returns an array of ConstraintsPtr,
		/// whereas the other constraint operations take a single constraints object.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, MemberCallbackSet set, MemberCallbackSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<MemberCallback> ConstraintQuery(CallContext cntx, MemberCallbackSet set, MemberCallbackSetConstraints constraints, QueryExpresion qexpr);

		/// <summary>
		/// maxRecords comes last, after qexpr, in the same position as in QueryDatabaseLimited.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		IEnumerable<MemberCallback> ConstraintQueryLimited(CallContext cntx, MemberCallbackSet set, MemberCallbackSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// Returns one UserAppMember for the given MemberCallback, which travels whole in the
		/// request body.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		UserAppMember MaterializeUserAppMemberRef(CallContext cntx, MemberCallback entity);

		/// <summary>
		/// All four key parts are strings, each a named member of the JSON body: _ChannelID,
		/// _HubID, _ApplicationID and _UserID. A client that swaps two values therefore still sends
		/// a well-formed request, but for a different key.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		MemberCallback LoadEntityByKey(CallContext cntx, string _ChannelID, string _HubID, string _ApplicationID, string _UserID);

		/// <summary>
		/// Takes the same four key parts as LoadEntityByKey, followed by the EntitySetType and
		/// EntitySetRelation arrays. futherDrillSets keeps that spelling as its wire name.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		MemberCallback LoadEntityGraphRecurs(CallContext cntx, string _ChannelID, string _HubID, string _ApplicationID, string _UserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		/// <summary>
		/// Takes the same four-part key as LoadEntityByKey but returns a List of MemberCallback
		/// instead of a single entity.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		List<MemberCallback> LoadEntityByNature(CallContext cntx, string _ChannelID, string _HubID, string _ApplicationID, string _UserID);

		/// <summary>
		/// Takes only the sorter tokens as a list of QToken; no MemberCallbackSet is passed.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		/// <summary>
		/// tkstr is a String sent alongside the current QueryExpresion, and no set is passed.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, String tkstr);
	}

	/// <summary>
	/// SOAP contract of MemberCallbackService2 (basicHttpBinding): the same operations.
	/// </summary>
	[ServiceContract]
	public interface IMemberCallbackService2
	{
		/// <summary>
		/// Without WebInvoke these are SOAP operations, and their parameter names still become
		/// element names in the message body. Renaming cntx or filter here therefore changes the
		/// SOAP contract as well.
		/// </summary>
		[OperationContract]
		MemberCallbackSet GetSetInfo(CallContext cntx, String filter);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, MemberCallbackSet set, MemberCallback[] entities);

		[OperationContract]
		ChangeOpResults<MemberCallbackUpdateResult> AddOrUpdateEntities(CallContext cntx, MemberCallbackSet set, MemberCallback[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, MemberCallbackSet set, MemberCallback[] entities);

		[OperationContract]
		MemberCallbackPageBlock NextPageBlock(CallContext cntx, MemberCallbackSet set, QueryExpresion qexpr, MemberCallback prevlast);

		[OperationContract]
		IEnumerable<MemberCallback> GetPageItems(CallContext cntx, MemberCallbackSet set, QueryExpresion qexpr, MemberCallback prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, MemberCallbackSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<MemberCallback> QueryDatabase(CallContext cntx, MemberCallbackSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<MemberCallback> QueryDatabaseLimited(CallContext cntx, MemberCallbackSet set, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// The constraint operations appear here too, with the same argument order as in
		/// IMemberCallbackService.
		/// </summary>
		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, MemberCallbackSet set, MemberCallbackSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, MemberCallbackSet set, MemberCallbackSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<MemberCallback> ConstraintQuery(CallContext cntx, MemberCallbackSet set, MemberCallbackSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<MemberCallback> ConstraintQueryLimited(CallContext cntx, MemberCallbackSet set, MemberCallbackSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		UserAppMember MaterializeUserAppMemberRef(CallContext cntx, MemberCallback entity);

		/// <summary>
		/// The four key parts are separate string elements in the SOAP message, in the same order
		/// as the JSON contract.
		/// </summary>
		[OperationContract]
		MemberCallback LoadEntityByKey(CallContext cntx, string _ChannelID, string _HubID, string _ApplicationID, string _UserID);

		[OperationContract]
		MemberCallback LoadEntityGraphRecurs(CallContext cntx, string _ChannelID, string _HubID, string _ApplicationID, string _UserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<MemberCallback> LoadEntityByNature(CallContext cntx, string _ChannelID, string _HubID, string _ApplicationID, string _UserID);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		/// <summary>
		/// IMemberCallbackService2 shares no base type with IMemberCallbackService, so each
		/// signature must be changed in both interfaces for the two endpoints to stay alike.
		/// </summary>
		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, String tkstr);
	}
}
