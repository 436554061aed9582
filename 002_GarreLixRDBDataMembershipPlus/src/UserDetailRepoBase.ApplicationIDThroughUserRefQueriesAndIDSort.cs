/*
 * Builds deferred LINQ queries over UserDetail sets and supplies a sort node that orders by ID.
 * Each nested query provider's GenQuery follows the same pipeline. It orders Source, adds any
 * pending ThenBy and the key sorts, asks GenSeqPredicates for a predicate relative to lastItem,
 * combines it with the current filter, and applies Where. Any failing step sets suc to false and
 * returns null. The ApplicationID and UserID providers fix their primary order themselves, while
 * the two Ref providers let Sorter.Node append the ordering. IDSort chooses OrderBy or ThenBy,
 * queryable or in-memory, from the shape of the sequence it extends, and can also render an ORDER
 * BY fragment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System.Linq.Expressions;
using System.Data.SqlClient;



namespace GarreLix.RDB.Data.MembershipPlus
{
	public abstract partial class UserDetailRepoBase
	{
		#region Query Provider classes

		public partial class QueryFromApplicationID : UserDetailRepoBase.QueryProvider
		{		 
			#region Query Methods

			/// <summary>
			/// Orders by ApplicationID in the sorter's direction, then layers the current ThenBy,
			/// the key sorts and the predicates on top, so each step must see the ordered result of
			/// the previous one.
			/// </summary>
			public override IEnumerable<UserDetail> GenQuery(CallContext cntx, UserDetail lastItem, out bool suc)
			{
				//-------------------------------------------
				//Convert the set to a queryable object
				//-------------------------------------------
                IEnumerable<UserDetail> res;
				suc = true;
				if (Sorter.Ascending)
				{
					// Keeping the IQueryable overload lets the key lambda stay an expression tree
					// a query provider can translate; other sequences get an in-memory sort with a
					// compiled delegate.
					if (Source is IQueryable<UserDetail>)
						res = (Source as IQueryable<UserDetail>).OrderBy(d => d.ApplicationID);
					else
						res = Source.OrderBy(d => d.ApplicationID);
				}
				else
				{
					if (Source is IQueryable<UserDetail>)
						res = (Source as IQueryable<UserDetail>).OrderByDescending(d => d.ApplicationID);
					else
						res = Source.OrderByDescending(d => d.ApplicationID);
				}

				// A pending ThenBy node extends the ordering before the key sorts are appended.
				if (Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery<UserDetail>(ref res, out suc);
					if (!suc) return null;
				}

				//-------------------------------------------------
				//Add ThenBys to Select the rest of sort nodes
				//-------------------------------------------------
				if(_keys != null && _keys.Length > 0)
				{
					//Take the item props which are part of ThenBy tokens, but not part of fwdpath
					//This is an important operation, because as we are going to run an OrderBy
					//against the set, we might need child properties of the entities that have to be included,
					//as in some Linq2SQL providers the related entities property values are not automatically
					//initialized as needed
					var eth = from et in Sorter.ThenBys
							  where _keys.Contains(et.Name)
							  select et;
					// Only ThenBy tokens whose names are listed in _keys reach this loop.
					var forwardPath = Sorter.ForwardPath;
					foreach (SortToken eti in eth)
					{
						// Tokens that access an entity, or come right after one, get no ordering
						// of their own here.
						if (eti.IsEntityAccess || (eti.PrevBy != null && eti.PrevBy.IsEntityAccess))
							continue;

						// Linear search by name; a token already present on the forward path is
						// not appended a second time.
						bool found = false;
						foreach (SortToken pathToken in forwardPath)
						{
							if (pathToken.Name == eti.Name)
							{
								found = true;
								break;
							}
						}

						if (!found)
						{
							SortNode Lptr;
							// The token takes the sorter's direction, and Append is passed
							// Sorter.Ascending too, so with a descending sorter a key named X is
							// added as a descending sort.
							eti.CurrDir = Sorter.CurrDir;
							eti.Node.Append(ref res, Sorter.Ascending, out Lptr, out suc);
							if (!suc) return null;
						}
					}
				}
                // pred1 is the expression form for queryables, pred0 its delegate form, and pred2
                // the delegate used only when a filter must be combined.
                Expression<Func<UserDetail, bool>> pred1 = null;
		        Func<UserDetail, bool> pred0 = null;
                Func<UserDetail, bool> pred2 = null;
				// When a filter exists its own parameter is reused so both bodies can be joined in
				// one lambda; otherwise a "d" parameter is created once and cached in
				// curr_lambda_para. Mixing two parameter objects would give a lambda whose body
				// refers to a parameter it does not declare.
				var para = _currFilter != null ? _currFilter.Parameters[0] : (curr_lambda_para ?? (curr_lambda_para = Expression.Parameter(typeof(UserDetail), "d")));
				// Given lastItem and the key names, this produces matching expression and delegate
				// predicates, or reports failure through suc.
				GenSeqPredicates(cntx, lastItem, _keys, para, out pred1, out pred0, out suc);
				if (!suc)
                    return null;

				// With no sequence predicate but a filter, the filter alone is applied in both
				// forms; with neither, no Where is added at all.
				if (_currFilter != null)
				{
					if (pred1 != null)
					{
						pred1 = Expression.Lambda<Func<UserDetail, bool>>(Expression.AndAlso(pred1.Body, _currFilter.Body), para);
                        // The closure calls pred0 and _currFilter0 only when the query is
                        // enumerated, and it short-circuits on the first false.
                        pred2 = d => pred0(d) && _currFilter0(d);
					}
					else
					{
						pred1 = _currFilter;
                        pred0 = _currFilter0;
					}
				}

				if (pred1 != null)
				{
					// The expression predicate goes to a queryable; otherwise pred2 is preferred
					// because only it contains both the sequence test and the filter.
					if (res is IQueryable<UserDetail>)
						res = (res as IQueryable<UserDetail>).Where(pred1);
					else
                        res = res.Where(pred2 != null ? pred2 : pred0);
				}

				// Nothing has run yet; the returned sequence executes when it is enumerated.
				return res;
			}

			#endregion
		}

		/// <summary>
		/// Same pipeline as the ApplicationID provider, with UserID as the primary sort and string
		/// key names.
		/// </summary>
		public class QueryFromUserID : UserDetailRepoBase.QueryProvider
		{
			public QueryFromUserID(string[] keys)
			{
				_keys = keys;
			}

			#region Cloneable Implementation

			/// <summary>
			/// The copy shares the same keys array and parameter p, so later changes to either are
			/// seen by both instances.
			/// </summary>
			public override QueryGenerator CreateCopy()
			{
				QueryFromUserID qcp = new QueryFromUserID(_keys);
				qcp.p = this.p;
				qcp._keys = _keys;
				return qcp;
			}

			#endregion Cloneable Implementation

			#region Query Methods

			/// <summary>
			/// Identical to the ApplicationID version except for the UserID primary key.
			/// </summary>
			public override IEnumerable<UserDetail> GenQuery(CallContext cntx, UserDetail lastItem, out bool suc)
			{
				//-------------------------------------------
				//Convert the set to a queryable object
				//-------------------------------------------
                IEnumerable<UserDetail> res;
				suc = true;
				if (Sorter.Ascending)
				{
					if (Source is IQueryable<UserDetail>)
						res = (Source as IQueryable<UserDetail>).OrderBy(d => d.UserID);
					else
						res = Source.OrderBy(d => d.UserID);
				}
				else
				{
					if (Source is IQueryable<UserDetail>)
						res = (Source as IQueryable<UserDetail>).OrderByDescending(d => d.UserID);
					else
						res = Source.OrderByDescending(d => d.UserID);
				}

				if (Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery<UserDetail>(ref res, out suc);
					if (!suc) return null;
				}

				//-------------------------------------------------
				//Add ThenBys to Select the rest of sort nodes
				//-------------------------------------------------
				if(_keys != null && _keys.Length > 0)
				{
					//Take the item props which are part of ThenBy tokens, but not part of fwdpath
					//This is an important operation, because as we are going to run an OrderBy
					//against the set, we might need child properties of the entities that have to be included,
					//as in some Linq2SQL providers the related entities property values are not automatically
					//initialized as needed
					var eth = from et in Sorter.ThenBys
							  where _keys.Contains(et.Name)
							  select et;
					var forwardPath = Sorter.ForwardPath;
					foreach (SortToken eti in eth)
					{
						if (eti.IsEntityAccess || (eti.PrevBy != null && eti.PrevBy.IsEntityAccess))
							continue;

						bool found = false;
						foreach (SortToken pathToken in forwardPath)
						{
							if (pathToken.Name == eti.Name)
							{
								found = true;
								break;
							}
						}

						if (!found)
						{
							SortNode Lptr;
							eti.CurrDir = Sorter.CurrDir;
							eti.Node.Append(ref res, Sorter.Ascending, out Lptr, out suc);
							if (!suc) return null;
						}
					}
				}
                Expression<Func<UserDetail, bool>> pred1 = null;
		        Func<UserDetail, bool> pred0 = null;
                Func<UserDetail, bool> pred2 = null;
				var para = _currFilter != null ? _currFilter.Parameters[0] : (curr_lambda_para ?? (curr_lambda_para = Expression.Parameter(typeof(UserDetail), "d")));
				GenSeqPredicates(cntx, lastItem, _keys, para, out pred1, out pred0, out suc);
				if (!suc)
                    return null;

				if (_currFilter != null)
				{
					if (pred1 != null)
					{
						pred1 = Expression.Lambda<Func<UserDetail, bool>>(Expression.AndAlso(pred1.Body, _currFilter.Body), para);
                        pred2 = d => pred0(d) && _currFilter0(d);
					}
					else
					{
						pred1 = _currFilter;
                        pred0 = _currFilter0;
					}
				}

				if (pred1 != null)
				{
					if (res is IQueryable<UserDetail>)
						res = (res as IQueryable<UserDetail>).Where(pred1);
					else
                        res = res.Where(pred2 != null ? pred2 : pred0);
				}

				return res;
			}

			#endregion
		}

		/// <summary>
		/// Query provider whose sort keys are SortTokens and whose ordering comes entirely from the
		/// sorter's node chain.
		/// </summary>
		public class QueryFromApplication_Ref : UserDetailRepoBase.QueryProvider
		{
            /// <summary>
            /// Fixed identifiers for this provider's set and its parent set.
            /// </summary>
            public override string SetTypeID
            {
                get { return "Application_SetDS"; }
            }
            public override string ParentSetTypeID
            {
                get { return "UserDetailSetDS"; }
            }

			/// <summary>
			/// The tokens are stored as given; a null array is tolerated later by the null checks
			/// in GenQuery.
			/// </summary>
			public QueryFromApplication_Ref(SortToken[] keys)
			{
				_skeys = keys;
			}

			#region Cloneable Implementation

			/// <summary>
			/// As with the string-keyed providers, the copy shares the token array and parameter p.
			/// </summary>
			public override QueryGenerator CreateCopy()
			{
				QueryFromApplication_Ref qcp = new QueryFromApplication_Ref(_skeys);
				qcp.p = this.p;
				qcp._skeys = _skeys;
				return qcp;
			}

			#endregion Cloneable Implementation

			#region Query Methods

			/// <summary>
			/// Starts from an unordered projection, so the first Append produces the OrderBy and
			/// later ones produce ThenBys, as IDSort's Append shows.
			/// </summary>
			public override IEnumerable<UserDetail> GenQuery(CallContext cntx, UserDetail lastItem, out bool suc)
			{
				SortNode LLPtr;
				SortNode Lptr;
				//-------------------------------------------
				//Convert the set to a queryable object
				//-------------------------------------------
				IEnumerable<UserDetail> res;
				suc = true;
				// Both branches build the same identity projection; direction is applied by the
				// Append calls below, and the projection keeps a queryable source queryable.
				if (Sorter.Ascending)
				{
					if (Source is IQueryable<UserDetail>)
						res = (from d in (Source as IQueryable<UserDetail>) select d);
					else
						res = from d in Source select d;
				}
				else
				{
					if (Source is IQueryable<UserDetail>)
						res = (from d in (Source as IQueryable<UserDetail>) select d);
					else
						res = from d in Source select d;
				}

				//------------------------------------------
				//Add OrderBy's/ThenBy's to the query
				//------------------------------------------
				Sorter.Node.Append(ref res, Sorter.Ascending, out LLPtr, out suc);
				// Append reports the node it stopped at through LLPtr; a failure ends the query.
				if (!suc) return null;

				// That node's pending ThenBy continues the ordering after the sorter's own chain.
				if (LLPtr != null && LLPtr.CurrThenBy != null)
				{
					LLPtr.CurrThenBy.UpdateQuery(ref res, out suc);
					if (!suc) return null;
				}

				//-------------------------------------------------
				//Add ThenBys to Select the rest of sort nodes
				//-------------------------------------------------
				if( _skeys != null && _skeys.Length > 0)
				{
					// Every key token is appended in array order using the sorter's direction.
					foreach(SortToken st in _skeys)
					{
						st.Node.Append(ref res, Sorter.Ascending, out Lptr, out suc);
						if (!suc) return null;
					}
				}
                Expression<Func<UserDetail, bool>> pred1 = null;
		        Func<UserDetail, bool> pred0 = null;
                Func<UserDetail, bool> pred2 = null;
				var para = _currFilter != null ? _currFilter.Parameters[0] : (curr_lambda_para ?? (curr_lambda_para = Expression.Parameter(typeof(UserDetail), "d")));
				// Token names are flattened to strings so GenSeqPredicates gets the same input
				// shape as in the string-keyed providers.
				var keyNames = new List<string>();
				// _skeys is iterated here with the same null check used above, so a null key array
				// yields no key names.
				if (_skeys != null)
					foreach (SortToken eth in _skeys)
						keyNames.Add(eth.Name);
				GenSeqPredicates(cntx, lastItem, keyNames.ToArray(), para, out pred1, out pred0, out suc);
				if (!suc)
                    return null;

				if (_currFilter != null)
				{
					if (pred1 != null)
					{
						pred1 = Expression.Lambda<Func<UserDetail, bool>>(Expression.AndAlso(pred1.Body, _currFilter.Body), para);
                        pred2 = d => pred0(d) && _currFilter0(d);
					}
					else
					{
						pred1 = _currFilter;
                        pred0 = _currFilter0;
					}
				}

				if (pred1 != null)
				{
					if (res is IQueryable<UserDetail>)
						res = (res as IQueryable<UserDetail>).Where(pred1);
					else
                        res = res.Where(pred2 != null ? pred2 : pred0);
				}

				return res;
			}

			#endregion
		}

		/// <summary>
		/// Same as the Application_Ref provider, but reporting the user set identifier.
		/// </summary>
		public class QueryFromUserRef : UserDetailRepoBase.QueryProvider
		{
            public override string SetTypeID
            {
                get { return "UserSetDS"; }
            }
            public override string ParentSetTypeID
            {
                get { return "UserDetailSetDS"; }
            }

			/// <summary>
			/// The tokens are kept as given and used both for sorting and for predicate key names.
			/// </summary>
			public QueryFromUserRef(SortToken[] keys)
			{
				_skeys = keys;
			}

			#region Cloneable Implementation

			/// <summary>
			/// The copy shares the token array and parameter p with the original.
			/// </summary>
			public override QueryGenerator CreateCopy()
			{
				QueryFromUserRef qcp = new QueryFromUserRef(_skeys);
				qcp.p = this.p;
				qcp._skeys = _skeys;
				return qcp;
			}

			#endregion Cloneable Implementation

			#region Query Methods

			/// <summary>
			/// Same pipeline as the Application_Ref provider's GenQuery.
			/// </summary>
			public override IEnumerable<UserDetail> GenQuery(CallContext cntx, UserDetail lastItem, out bool suc)
			{
				SortNode LLPtr;
				SortNode Lptr;
				//-------------------------------------------
				//Convert the set to a queryable object
				//-------------------------------------------
				IEnumerable<UserDetail> res;
				suc = true;
				if (Sorter.Ascending)
				{
					if (Source is IQueryable<UserDetail>)
						res = (from d in (Source as IQueryable<UserDetail>) select d);
					else
						res = from d in Source select d;
				}
				else
				{
					if (Source is IQueryable<UserDetail>)
						res = (from d in (Source as IQueryable<UserDetail>) select d);
					else
						res = from d in Source select d;
				}

				//------------------------------------------
				//Add OrderBy's/ThenBy's to the query
				//------------------------------------------
				Sorter.Node.Append(ref res, Sorter.Ascending, out LLPtr, out suc);
				if (!suc) return null;

				if (LLPtr != null && LLPtr.CurrThenBy != null)
				{
					LLPtr.CurrThenBy.UpdateQuery(ref res, out suc);
					if (!suc) return null;
				}

				//-------------------------------------------------
				//Add ThenBys to Select the rest of sort nodes
				//-------------------------------------------------
				if( _skeys != null && _skeys.Length > 0)
				{
					foreach(SortToken st in _skeys)
					{
						st.Node.Append(ref res, Sorter.Ascending, out Lptr, out suc);
						if (!suc) return null;
					}
				}
                Expression<Func<UserDetail, bool>> pred1 = null;
		        Func<UserDetail, bool> pred0 = null;
                Func<UserDetail, bool> pred2 = null;
				var para = _currFilter != null ? _currFilter.Parameters[0] : (curr_lambda_para ?? (curr_lambda_para = Expression.Parameter(typeof(UserDetail), "d")));
				var keyNames = new List<string>();
				if (_skeys != null)
					foreach (SortToken eth in _skeys)
						keyNames.Add(eth.Name);
				GenSeqPredicates(cntx, lastItem, keyNames.ToArray(), para, out pred1, out pred0, out suc);
				if (!suc)
                    return null;

				if (_currFilter != null)
				{
					if (pred1 != null)
					{
						pred1 = Expression.Lambda<Func<UserDetail, bool>>(Expression.AndAlso(pred1.Body, _currFilter.Body), para);
                        pred2 = d => pred0(d) && _currFilter0(d);
					}
					else
					{
						pred1 = _currFilter;
                        pred0 = _currFilter0;
					}
				}

				if (pred1 != null)
				{
					if (res is IQueryable<UserDetail>)
						res = (res as IQueryable<UserDetail>).Where(pred1);
					else
                        res = res.Where(pred2 != null ? pred2 : pred0);
				}

				return res;
			}

			#endregion
		}

		#endregion

        #region SortToken implementation classes

		
        public partial class IDSort : SortNode
		{
			#region Constructor
			
			public IDSort() : base()
			{
			}

            /// <summary>
            /// These flags are only stored; none of the Append overloads shown here reads them.
            /// </summary>
            public IDSort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsItemNamed = isnamed;
            }
            public IDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;
            }

			#endregion Constructor

			#region SortNode implementation
			
			/// <summary>
			/// The new node has default flags; nothing is copied from this instance.
			/// </summary>
			public override SortNode CreateNode()
			{
				IDSort nN = new IDSort();
				return nN;
			}

			public override string Name
			{
				get { return "ID"; }
			}

			public override string Property
			{
				get { return "ID"; }
			}

			/// <summary>
			/// ID ends a sort chain: Next always returns null, and any assigned value is discarded.
			/// </summary>
			public override SortNode Next
			{
				get
				{
					return null;
				}
				set
				{
				}
			}
			
			/// <summary>
			/// Append returns this node as Nptr, so its own pending ThenBy is applied after it, and
			/// only when appending succeeded.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode Nptr;
				Append<T>(ref Enum, out Nptr, out Suc);
				if(Nptr.CurrThenBy != null && Suc)
					Nptr.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
			}

			/// <summary>
			/// Passing null makes the node use its own Ascending value.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append<T>(ref Enum, null, out next, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				// An explicit Asc wins over the node's stored Ascending.
				bool Asec = Asc.HasValue ? (bool)Asc : Ascending;

				//-----------------------------------------------
				//Generate an additional Order/ThenBy expression
				//-----------------------------------------------
				ParameterExpression para = Provider.p ?? Expression.Parameter(typeof(T), "d");
				// The cast needs the ID member to be string typed on the accessed object.
				// Provider.Accessor, when set, replaces the parameter as the object whose ID is
				// read.
				Expression<Func<T, string>> ordr;
				if (Provider.Accessor == null)
					ordr = Expression.Lambda(Expression.PropertyOrField(para, "ID"), para) as Expression<Func<T, string>>;
				else
					ordr = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "ID"), para) as Expression<Func<T, string>>;
				// The compiled form serves the in-memory branches below.
				Func<T, string> cordr = ordr.Compile();

				// Ordered types are tested before their unordered bases so that an existing
				// ordering is extended with ThenBy, not replaced by OrderBy. For example, after an
				// order by UserID, rows with equal UserID are then sorted by ID.
				if(Enum is IOrderedQueryable<T>)
				{
					if(Asec)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(ordr);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(ordr);
				}
				else if (Enum is IQueryable<T>)
				{
					if(Asec)
						Enum = (Enum as IQueryable<T>).OrderBy(ordr);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending(ordr);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if(Asec)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(cordr);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(cordr);
				}
				else
				{
					if(Asec)
						Enum = Enum.OrderBy(cordr);
					else
						Enum = Enum.OrderByDescending(cordr);
				}
			}

			/// <summary>
			/// Variant used when a caller already holds the lambda parameter and an accessor
			/// expression cac for the object that owns ID.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				bool Asec = Asc.HasValue ? (bool)Asc : Ascending;

				// This writes shared provider state: later calls to the other Append overload
				// build their lambdas with this same parameter.
				Provider.p = p;
				//-----------------------------------------------
				//Generate an additional Order/ThenBy expression
				//-----------------------------------------------
				Expression<Func<T, string>> ordr = Expression.Lambda(Expression.PropertyOrField(cac, "ID"), new ParameterExpression[] { p }) as Expression<Func<T, string>>;
				Func<T, string> cordr = ordr.Compile();

				if(Enum is IOrderedQueryable<T>)
				{
					if(Asec)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(ordr);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(ordr);
				}
				else if (Enum is IQueryable<T>)
				{
					if(Asec)
						Enum = (Enum as IQueryable<T>).OrderBy(ordr);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending(ordr);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if(Asec)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(cordr);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(cordr);
				}
				else
				{
					if(Asec)
						Enum = Enum.OrderBy(cordr);
					else
						Enum = Enum.OrderByDescending(cordr);
				}
			}

			/// <summary>
			/// Adds this node's ID column to the ORDER BY text, always using the node's own
			/// Ascending and ignoring any direction override passed to Append.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				// A separator is needed only when earlier sort columns exist; if OrderExpr already
				// holds "X ASC", the result becomes "X ASC, …".
				string coma = (sqlexpr.OrderExpr.Length > 0 ? ", " : "");
				
				if(!sqlexpr.PathAppended)			
				{				
					// Without a path prefix the column is qualified by the mapped schema and the
					// quoted UserDetails table, with the mapped schema text placed directly before
					// the quoted table name.
					sqlexpr.OrderExpr.Append(coma + rspecs.mapSchema("dbo") + rspecs._elq + "UserDetails" + rspecs._erq + "." + rspecs._elq + "ID" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
				}
				else
				{
					// When a join path was appended, its current path text prefixes the quoted ID
					// column instead.
					sqlexpr.OrderExpr.Append(coma + sqlexpr.CurrentPath + "" + rspecs._elq + "ID" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
				}
			}
			#endregion			
		}

		#endregion
	}
}
