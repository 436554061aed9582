/*
 * Supplies the User query providers with text for a named User property, with LINQ predicates and
 * with the ordering and filter parts of a query. Property text is either a reference through
 * lastItem or a literal value. Predicates merge a per-query filter with a process-wide filter and
 * are cached per filter node. InitQuery must run before RepoSqlQuery or GenQuery, because both
 * read the _currFilter, _currFilter0, FilterExprCode and CurrFilterExpr values it sets.
 * InitGlobalFilter changes the static filter shared by every provider and empties the static cache
 * so later InitQuery calls rebuild against it. QueryFromID orders by ID, then by the key tokens,
 * and filters in LINQ.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using System.Linq.Expressions;
using System.Reflection;
using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.Data.MembershipPlus
{
	public abstract partial class
		UserRepoBase : IJointSet
	{
			public abstract partial class QueryProvider :
				UserRepoBase.QueryProviderBase
			{                           
				/// <summary>
				/// Maps a User property name to expression text. Stored columns come back as
				/// "lastItem." + Path + name with expr left true, so Path "" and Name "Username"
				/// give "lastItem.Username". Date columns come back as a literal of the form
				/// yyyy-MM-dd HH:mm:ss.fff followed by " Utc". A null nullable value comes back as
				/// "null". Both of these set expr to false. Every matched name sets term to true.
				/// An unknown name sets suc to false and returns an empty string. steps is not
				/// touched.
				/// </summary>
				public override string GetEntityProperty(CallContext cntx, Object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
				{
										expr = true;
					
					suc = true;
					// Resolves the whole Path from item, so the null tests and date literals below
					// use the value on the object the path leads to.
					var entity = GetItem(item, false);

					switch (Name) {
						case "ID": 
 							term = true;
							return "lastItem." + Path + "ID";
						case "Password": 
 							term = true;
							return "lastItem." + Path + "Password";
						case "PasswordFormat": 
 							term = true;
							return "lastItem." + Path + "PasswordFormat";
						case "PasswordQuestion": 
 							term = true;
							
	// A null value is emitted as the literal null rather than a member reference, with expr false
	// to mark it as a value.
	if(entity.PasswordQuestion == null) { expr = false; return  "null";}
							return "lastItem." + Path + "PasswordQuestion";
						case "PasswordAnswer": 
 							term = true;
							
	if(entity.PasswordAnswer == null) { expr = false; return  "null";}
							return "lastItem." + Path + "PasswordAnswer";
						case "PasswordSalt": 
 							term = true;
							return "lastItem." + Path + "PasswordSalt";
						case "FirstName": 
 							term = true;
							
	if(entity.FirstName == null) { expr = false; return  "null";}
							return "lastItem." + Path + "FirstName";
						case "LastName": 
 							term = true;
							
	if(entity.LastName == null) { expr = false; return  "null";}
							return "lastItem." + Path + "LastName";
						// expr is cleared up front because a date is written out as a literal of
						// its value. The invariant culture keeps the digits and separators fixed
						// whatever the thread culture is.
						case "CreateOn": expr = false; 
 							term = true;
							return  entity.CreateOn.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + " Utc";
						case "Username": 
 							term = true;
							return  "lastItem." + Path + "Username";
						case "IsAnonymous": 
 							term = true;
							return  "lastItem." + Path + "IsAnonymous";
						case "IsApproved": 
 							term = true;
							return  "lastItem." + Path + "IsApproved";
						case "Status": 
 							term = true;
							return "lastItem." + Path + "Status";
						case "TimeZone": 
 							term = true;
							 
    if(entity.TimeZone == null) { expr = false; return  "null";}
							return "lastItem." + Path + "TimeZone";
						case "FailedPasswordAnswerAttemptCount": 
 							term = true;
							 
    if(entity.FailedPasswordAnswerAttemptCount == null) { expr = false; return  "null";}
							return "lastItem." + Path + "FailedPasswordAnswerAttemptCount";
						// expr is already false here, so the null branch repeats it. .Value is
						// read only after the null test.
						case "FailedPasswordAnswerAttemptWindowStart": expr = false; 
 							term = true;
							 
	if(entity.FailedPasswordAnswerAttemptWindowStart == null) { expr = false; return  "null";}
							return  entity.FailedPasswordAnswerAttemptWindowStart.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + " Utc";
						case "FailedPasswordAttemptCount": 
 							term = true;
							 
    if(entity.FailedPasswordAttemptCount == null) { expr = false; return  "null";}
							return "lastItem." + Path + "FailedPasswordAttemptCount";
						case "FailedPasswordAttemptWindowStart": expr = false; 
 							term = true;
							 
	if(entity.FailedPasswordAttemptWindowStart == null) { expr = false; return  "null";}
							return  entity.FailedPasswordAttemptWindowStart.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + " Utc";
						case "LastLoginDate": expr = false; 
 							term = true;
							 
	if(entity.LastLoginDate == null) { expr = false; return  "null";}
							return  entity.LastLoginDate.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + " Utc";
						case "LastPasswordChangedDate": expr = false; 
 							term = true;
							 
	if(entity.LastPasswordChangedDate == null) { expr = false; return  "null";}
							return  entity.LastPasswordChangedDate.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + " Utc";
						// Names that are not User columns fail softly through suc instead of
						// throwing.
						default:
								suc = false;
								return "";
					}
				}

                /// <summary>
                /// Delegates with Prefix true, which gives the same "lastItem."-prefixed references
                /// as the name-based overload.
                /// </summary>
                public override string GetEntityProperty(CallContext cntx, Object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc) {
                	return GetEntityProperty(cntx, item, Node, true, ref steps, ref term, out expr, out suc);
                }

				/// <summary>
				/// Same mapping as the name-based overload, driven by a sort token. Prefix chooses
				/// between "lastItem." + Path + name and bare Path + name. For example, Path
				/// "Profile." and token ID give "lastItem.Profile.ID" or "Profile.ID". Date and
				/// null results ignore Prefix because they are literals.
				/// </summary>
				public override string GetEntityProperty(CallContext cntx, Object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
				{
					expr = true;
					
					suc = true;
					// When the previous token is an entity access, GetItem reads only the last
					// Path segment from item instead of walking the whole path.
					var entity = GetItem(item, Node.PrevBy != null && Node.PrevBy.IsEntityAccess);

					switch (Node.Name) {
						case "ID": 
 							term = true;
							if (Prefix) return "lastItem." + Path +  "ID";
							else return Path + "ID";
						case "Password": 
 							term = true;
							if (Prefix) return "lastItem." + Path +  "Password";
							else return Path + "Password";
						case "PasswordFormat": 
 							term = true;
							if (Prefix) return "lastItem." + Path +  "PasswordFormat";
							else return Path + "PasswordFormat";
						case "PasswordQuestion": 
 							term = true;
							
	if(entity.PasswordQuestion == null) { expr = false; return  "null";}
							if (Prefix) return "lastItem." + Path +  "PasswordQuestion";
							else return Path + "PasswordQuestion";
						case "PasswordAnswer": 
 							term = true;
							
	if(entity.PasswordAnswer == null) { expr = false; return  "null";}
							if (Prefix) return "lastItem." + Path +  "PasswordAnswer";
							else return Path + "PasswordAnswer";
						case "PasswordSalt": 
 							term = true;
							if (Prefix) return "lastItem." + Path +  "PasswordSalt";
							else return Path + "PasswordSalt";
						case "FirstName": 
 							term = true;
							
	if(entity.FirstName == null) { expr = false; return  "null";}
							if (Prefix) return "lastItem." + Path +  "FirstName";
							else return Path + "FirstName";
						case "LastName": 
 							term = true;
							
	if(entity.LastName == null) { expr = false; return  "null";}
							if (Prefix) return "lastItem." + Path +  "LastName";
							else return Path + "LastName";
						// Date columns ignore Prefix and are always returned as literal values.
						case "CreateOn": expr = false; 
 							term = true;
							return  entity.CreateOn.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + " Utc";
						case "Username": 
 							term = true;
							if (Prefix) return "lastItem." + Path +  "Username";
							else return Path + "Username";
						case "IsAnonymous": 
 							term = true;
							if (Prefix) return "lastItem." + Path +  "IsAnonymous";
							else return Path + "IsAnonymous";
						case "IsApproved": 
 							term = true;
							if (Prefix) return "lastItem." + Path +  "IsApproved";
							else return Path + "IsApproved";
						case "Status": 
 							term = true;
							if (Prefix) return "lastItem." + Path +  "Status";
							else return Path + "Status";
						case "TimeZone": 
 							term = true;
							 
    if(entity.TimeZone == null) { expr = false; return  "null";}
							if (Prefix) return "lastItem." + Path +  "TimeZone";
							else return Path + "TimeZone";
						case "FailedPasswordAnswerAttemptCount": 
 							term = true;
							 
    if(entity.FailedPasswordAnswerAttemptCount == null) { expr = false; return  "null";}
							if (Prefix) return "lastItem." + Path +  "FailedPasswordAnswerAttemptCount";
							else return Path + "FailedPasswordAnswerAttemptCount";
						case "FailedPasswordAnswerAttemptWindowStart": expr = false; 
 							term = true;
							 
	if(entity.FailedPasswordAnswerAttemptWindowStart == null) { expr = false; return  "null";}
							return  entity.FailedPasswordAnswerAttemptWindowStart.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + " Utc";
						case "FailedPasswordAttemptCount": 
 							term = true;
							 
    if(entity.FailedPasswordAttemptCount == null) { expr = false; return  "null";}
							if (Prefix) return "lastItem." + Path +  "FailedPasswordAttemptCount";
							else return Path + "FailedPasswordAttemptCount";
						case "FailedPasswordAttemptWindowStart": expr = false; 
 							term = true;
							 
	if(entity.FailedPasswordAttemptWindowStart == null) { expr = false; return  "null";}
							return  entity.FailedPasswordAttemptWindowStart.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + " Utc";
						case "LastLoginDate": expr = false; 
 							term = true;
							 
	if(entity.LastLoginDate == null) { expr = false; return  "null";}
							return  entity.LastLoginDate.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + " Utc";
						case "LastPasswordChangedDate": expr = false; 
 							term = true;
							 
	if(entity.LastPasswordChangedDate == null) { expr = false; return  "null";}
							return  entity.LastPasswordChangedDate.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + " Utc";
						default:
								suc = false;
								return "";
					}
				}

				/// <summary>
				/// Resolves the User that Path points to from item by reflection. A blank or
				/// whitespace Path means item itself. Otherwise the trailing dot is dropped and
				/// Path is split on dots, so "A.B." gives A and B. With last false each property is
				/// read in turn (item.A.B). With last true only the final name is read from item
				/// (item.B). The result is cast with as, so an object that is not a User ends as
				/// null.
				/// </summary>
				protected User GetItem(object item, bool last)
				{
					if (Path.Trim() == "")
						return item as User;
					else {
						var names = Path.TrimEnd('.').Split('.');
						object obj = item;
						if (last) {
							var pi = obj.GetType().GetProperty(names[names.Length - 1]);
							obj = pi.GetValue(obj, null);
						} else {
							for (int i = 0; i < names.Length; i++) {
								var pi = obj.GetType().GetProperty(names[i]);
								obj = pi.GetValue(obj, null);
							}
						}
						return obj as User;
					}
				}

				/// <summary>
				/// Dictionaries reject null keys, so a query with no filter caches its predicates
				/// under this private placeholder.
				/// </summary>
				private static IExpressionNode _nullExprKey = new UserFilter(); 
				/// <summary>
				/// Cache shared by all providers of this type, keyed by filter node. Each value
				/// holds the combined expression, the filter's code text and the compiled delegate
				/// at indexes 0, 1 and 2. It is guarded by locking the dictionary itself.
				/// </summary>
				protected static Dictionary<IExpressionNode, ArrayList> Predicates = new Dictionary<IExpressionNode, ArrayList>();
				protected static Dictionary<string, ArrayList> SeqFilters = new Dictionary<string, ArrayList>();

				/// <summary>
				/// Process-wide filter set by InitGlobalFilter and merged into every predicate
				/// InitQuery builds. BuildinFilter0 is its compiled form.
				/// </summary>
				protected static Expression<Func<User, bool>> BuildinFilter = null;
				protected static Func<User, bool> BuildinFilter0 = null;

                public void InitQuery(IExpressionNode pexpr) {
                    InitQuery(pexpr, false);
                }

				/// <summary>
				/// Sets this provider's current filter from pexpr. Cached predicates for the same
				/// node are reused unless refresh is true. Keys compare with the node type's own
				/// equality.
				/// </summary>
				public void InitQuery(IExpressionNode pexpr, bool refresh)
				{
					LocalFilterExpr = pexpr;

					ArrayList preds; 
					var trypexpr = pexpr != null ? pexpr : _nullExprKey;

					// The lock covers both building and reading the cache entry. CurrFilterExpr,
					// set at the end, is assigned outside it.
					lock (Predicates)
					if (refresh || !Predicates.TryGetValue(trypexpr, out preds)) {
						preds = new ArrayList();
						
						Expression<Func<User, bool>> tmpFilter = null;
						if (pexpr != null) {
							// The local body must use the same ParameterExpression as the global
							// filter so the two bodies can be joined into one lambda. A fresh
							// parameter named d is made only when no global filter exists.
							var e = BuildinFilter == null ?
									Expression.Parameter(typeof(User), "d") : BuildinFilter.Parameters[0];
							// Output builds the body from e and also writes the filter's code text
							// into FilterExprCode, which is cached alongside it.
							var leftpexpr = pexpr.Output(e, out FilterExprCode);

							tmpFilter = Expression.Lambda<Func<User, bool>>(leftpexpr, new ParameterExpression [] { e });
						} else tmpFilter = null;


						// There are three outcomes. With no global filter the result is just the
						// local filter, possibly null. With both filters it is (!d.IsRecorded ||
						// global) && local. With only a global filter it is (!d.IsRecorded ||
						// global). An item whose IsRecorded is false therefore always passes the
						// global part.
						if (BuildinFilter == null) {
							_currFilter = tmpFilter;
							_currFilter0 = _currFilter == null ? null : _currFilter.Compile();
						} else if (tmpFilter != null) {
							var p0p = BuildinFilter.Parameters[0];
							var notexpr = Expression.Not(Expression.PropertyOrField(p0p, "IsRecorded"));
							var orbinary = Expression.OrElse(notexpr, BuildinFilter.Body);

							_currFilter = Expression.Lambda<Func<User, bool>>(Expression.AndAlso(orbinary, tmpFilter.Body), 
										new ParameterExpression [] { p0p });
							_currFilter0 = _currFilter.Compile();
						} else {
							var p0p = BuildinFilter.Parameters[0];
							var notexpr = Expression.Not(Expression.PropertyOrField(p0p, "IsRecorded"));
							var orbinary = Expression.OrElse(notexpr, BuildinFilter.Body);

							_currFilter = Expression.Lambda<Func<User, bool>>(orbinary, 
										new ParameterExpression [] { p0p });
							_currFilter0 = _currFilter.Compile();
						}

						// The cache-hit branch reads index 0, 1 and 2 back as expression, code
						// text and delegate, so this order must match.
						preds.Add(_currFilter);
						preds.Add(FilterExprCode);
						preds.Add(_currFilter0);

						// Without refresh this is reached only after TryGetValue missed, so the
						// key is new. With refresh an existing entry is overwritten instead.
						if (!refresh || !Predicates.ContainsKey(trypexpr))
							Predicates.Add(trypexpr, preds);
						else Predicates[trypexpr] = preds;
					} else {
						// A cache hit restores all three values, including the FilterExprCode from
						// the earlier build.
						_currFilter = preds[0] as Expression<Func<User, bool>>;
						FilterExprCode = preds[1] as string;
						_currFilter0 = preds[2] as Func<User, bool>;
					}

					CurrFilterExpr = pexpr;
				}

				/// <summary>
				/// Sets or extends the process-wide filter and returns the note text its Output
				/// produced. A null pexpr removes the global filter and returns an empty string.
				/// Otherwise the new condition is ANDed onto any existing one under the same
				/// parameter, so calls with X and then Y leave X &amp;&amp; Y. A call with null is
				/// the only way to start over.
				/// </summary>
				public static string InitGlobalFilter(IExpressionNode pexpr)
				{
					if (pexpr == null) {
						// Cached predicates embed the old global filter, so the cache is emptied
						// whenever it changes. Existing providers keep their current _currFilter
						// until InitQuery runs again.
						if (Predicates != null) lock (Predicates) Predicates.Clear();
						BuildinFilter = null;
						BuildinFilter0 = null;

						return "";
					} else {
						if (Predicates != null) lock (Predicates) Predicates.Clear();
						
						string Note_BuildinFilter;
						if (BuildinFilter == null) {
							var e = Expression.Parameter(typeof(User), "d");
							var expr = pexpr.Output(e, true, out Note_BuildinFilter);
							BuildinFilter = Expression.Lambda<Func<User, bool>>(expr, new ParameterExpression [] { e });
							BuildinFilter0 = BuildinFilter.Compile();
						} else {
							// Reusing the existing parameter keeps both bodies bound to one
							// ParameterExpression, which joining them with AndAlso into a single
							// lambda requires.
							var e = BuildinFilter.Parameters[0];
							var expr = pexpr.Output(e, true, out Note_BuildinFilter);
							var binop = Expression.AndAlso(BuildinFilter.Body, expr);
							BuildinFilter = Expression.Lambda<Func<User, bool>>(binop, new ParameterExpression [] { e });
							BuildinFilter0 = BuildinFilter.Compile();
						}

						return Note_BuildinFilter;
					}
				}

				/// <summary>
				/// Drops one cached entry so the next InitQuery for that node rebuilds it. The
				/// no-filter entry sits under a private key and is not reached here. A null key
				/// makes Dictionary.Remove throw.
				/// </summary>
				public void RemoveFilter(IExpressionNode key)
				{
					lock (Predicates) Predicates.Remove(key);
				}
				
                /// <summary>
                /// Builds the SQL form of the query. Ordering comes from the sorter plus the key
                /// tokens. The filter text combines the sequence predicate built from lastItem and
                /// the keys, the current filter, and the context filter for "User". With all three
                /// present it reads ( S ) And ( F ) And ( C ). Returns null with suc false if
                /// GenSeqPredicates fails. joins is filled by the ToSql calls.
                /// </summary>
                public SqlQueryExpr RepoSqlQuery(CallContext cntx, UserRepoBase repo, IRepoSpecs rspecs, User lastItem, out bool suc, out SetRefTree joins)
                {
                    // Key names are derived once from _skeys when only those were given, and kept
                    // in _keys for later calls.
                    if (_keys == null && _skeys != null) {
                        var dummy = new List<string>();
                        foreach (var tk in _skeys) dummy.Add(tk.Name);
                        _keys = dummy.ToArray();
                    }

                    suc = true;
                    var sqlexpr = new SqlQueryExpr();
                    joins = new SetRefTree();
                    
                    Sorter.ToSql(cntx, rspecs, sqlexpr, joins);
                    // Each key token among the sorter's then-bys becomes an extra order term.
                    // Entity-access tokens, tokens after an entity access and names already on the
                    // forward path are skipped, so no column is ordered twice. Each added term
                    // takes the sorter's current direction.
                    if (_keys != null && _keys.Length > 0) {
                        var tks = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));

                        var fwpath = Sorter.ForwardPath;
                        foreach (var tk in tks) {
                            if (tk.IsEntityAccess ||
                                tk.PrevBy != null && tk.PrevBy.IsEntityAccess) continue;

                            bool skip = false;
                            foreach (var tk2 in fwpath) {
                                if (tk2.Name == tk.Name) {
                                    skip = true;
                                    break;
                                }
                            }
                            if (skip) continue;

                            tk.CurrDir = Sorter.CurrDir;
                            tk.ToSql(cntx, rspecs, sqlexpr, joins);
                        }
                    }

                    Expression<Func<User, bool>> combiner = null;
					Func<User, bool> combiner0 = null;
					ParameterExpression predparam;
					// The sequence predicate must share the current filter's parameter. Without a
					// filter, one parameter is created once and reused on later calls.
					if (_currFilter != null)
						predparam = _currFilter.Parameters[0];
					else {
						if (curr_lambda_para == null)
							curr_lambda_para = Expression.Parameter(typeof(User), "d");
						predparam = curr_lambda_para;
					}
					var seqpred = GenSeqPredicates(cntx, lastItem, _keys, predparam, out combiner, out combiner0, out suc);      

					if(!suc) return null;

                    // FilterExpr is wrapped in parentheses before each And so earlier text keeps
                    // its grouping, and S becomes ( S ) And ( F ).
                    if (seqpred != null) {
                        string filterstr;
                        seqpred.ToSql(cntx, rspecs, sqlexpr, joins, lastItem, false, out filterstr);
                        if (CurrFilterExpr != null) {
                            var sqlexpr2 = new SqlQueryExpr();
                            CurrFilterExpr.ToSql(cntx, rspecs, sqlexpr2, joins, lastItem, false, out filterstr);
                            sqlexpr.FilterExpr.Insert(0, "( ");
                            sqlexpr.FilterExpr.Append(" ) And ( " + sqlexpr2.FilterExpr + " )");
                        }
   						if (cntx.ContextFilterExpr("User") != null && cntx.ContextFilterExpr("User") is IExpressionNode) {
							var exprnode = cntx.ContextFilterExpr("User") as IExpressionNode;
                            var sqlexpr3 = new SqlQueryExpr();
                            exprnode.ToSql(cntx, rspecs, sqlexpr3, joins, lastItem, false, out filterstr);
							// When the current filter was added the text is already wrapped, so
							// the context filter is only appended.
							if (CurrFilterExpr != null)
                            	sqlexpr.FilterExpr.Append(" And ( " + sqlexpr3.FilterExpr + " )");
							else {
								sqlexpr.FilterExpr.Insert(0, "( ");
                            	sqlexpr.FilterExpr.Append(" ) And ( " + sqlexpr3.FilterExpr + " )");
							}
   						}
                    } else {
                        // Without a sequence predicate the current filter writes straight into
                        // sqlexpr and the context filter is wrapped on as ( F ) And ( C ). With no
                        // current filter, the context filter alone becomes the filter text.
                        if (CurrFilterExpr != null) {
                            string filterstr;
                            CurrFilterExpr.ToSql(cntx, rspecs, sqlexpr, joins, lastItem, false, out filterstr);
   							if (cntx.ContextFilterExpr("User") != null && cntx.ContextFilterExpr("User") is IExpressionNode) {
								var exprnode = cntx.ContextFilterExpr("User") as IExpressionNode;
                            	var sqlexpr3 = new SqlQueryExpr();
                            	exprnode.ToSql(cntx, rspecs, sqlexpr3, joins, lastItem, false, out filterstr);
                            	sqlexpr.FilterExpr.Insert(0, "( ");
                            	sqlexpr.FilterExpr.Append(" ) And ( " + sqlexpr3.FilterExpr + " )");
   							}
                        }
						else if (cntx.ContextFilterExpr("User") != null && cntx.ContextFilterExpr("User") is IExpressionNode) {
							var exprnode = cntx.ContextFilterExpr("User") as IExpressionNode;
                            string filterstr;
                            exprnode.ToSql(cntx, rspecs, sqlexpr, joins, lastItem, false, out filterstr);
						}
                    }
										
                    return sqlexpr;
                }
	
			}
			

			/// <summary>
			/// Provider whose GenQuery orders by ID and builds a LINQ query over Source.
			/// </summary>
			public class QueryFromID : 
	    		UserRepoBase.QueryProvider
    		{
    			public QueryFromID(string[] keys) { _keys = keys; }
    			public override QueryGenerator CreateCopy()
    			{
    				// Only p and _keys are set on the copy in this initializer, and the copy
    				// shares the same keys array.
    				return new UserRepoBase.QueryFromID(_keys) { p = p, _keys = _keys };
    			}
    			
    			/// <summary>
    			/// Builds the LINQ query in this order: ID in the sorter's direction, the current
    			/// then-by, the key tokens, then one Where that combines the sequence predicate
    			/// from lastItem with the current filter. Returns null with suc false when any step
    			/// fails.
    			/// </summary>
    			public override IEnumerable<User> GenQuery(CallContext cntx, User lastItem, out bool suc)
    			{
    				IEnumerable<User> query;

                    suc = true;

	                if (Sorter.Ascending) {
	                	// An IQueryable source keeps expression-based operators so its provider
	                	// can translate them. Any other source uses in-memory Enumerable
	                	// operators.
	                	if (Source is IQueryable<User>)
		                    query = Source.AsQueryable().OrderBy(d =>  d.ID );
		                else query = Source.OrderBy(d =>  d.ID );
		            } else {
	                	if (Source is IQueryable<User>)
		                    query = Source.AsQueryable().OrderByDescending(d =>  d.ID );
		                else query = Source.OrderByDescending(d =>  d.ID );
		            }

                    if (Sorter.CurrThenBy != null) {
                        Sorter.CurrThenBy.Node.UpdateQuery(ref query, out suc);
                        if(!suc) return null;
                    }

                    if (_keys != null && _keys.Length > 0) {
	                    var tks = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));

	                    var fwpath = Sorter.ForwardPath;
	                    // Same key selection as in RepoSqlQuery, but each remaining token appends
	                    // an order step to the LINQ query.
	                    foreach (var tk in tks) {
	                        if (tk.IsEntityAccess ||
	                            tk.PrevBy != null && tk.PrevBy.IsEntityAccess) continue;
	                            
	                        bool skip = false;
	                        foreach(var tk2 in fwpath) {
	                            if (tk2.Name == tk.Name) {
	                                skip = true;
	                                break;
	                            }
	                        }
	                        if (skip) continue;

	                        tk.CurrDir = Sorter.CurrDir;
	                        SortNode node;
	                        tk.Node.Append(ref query, Sorter.Ascending, out node, out suc);
                            if(!suc) return null;
	                    }
	                }

    				Expression<Func<User, bool>> seqpred = null;
					Func<User, bool> combiner0 = null;
					Func<User, bool> combiner = null;
					ParameterExpression predparam;
					if (_currFilter != null)
						predparam = _currFilter.Parameters[0];
					else {
						if (curr_lambda_para == null)
							curr_lambda_para = Expression.Parameter(typeof(User), "d");
						predparam = curr_lambda_para;
					}
					// The return value is ignored. The expression form comes back through seqpred
					// and the compiled form through combiner0.
					GenSeqPredicates(cntx, lastItem, _keys, predparam, out seqpred, out combiner0, out suc);

					if(!suc) return null;

    				// The expression and delegate forms are combined together so either can be
    				// applied below. Without a sequence predicate the current filter alone is
    				// used.
    				if (_currFilter != null) {
    					if (seqpred != null) {
		                    // Both bodies share predparam, which here is the current filter's own
		                    // parameter, so joining them needs no rewriting.
		                    seqpred = Expression.Lambda<Func<User, bool>>
		                    						(Expression.AndAlso(seqpred.Body, _currFilter.Body), 
		                    								new [] { predparam });
							combiner = (d) => combiner0(d) && _currFilter0(d);
    					}
    					else {
    						seqpred = _currFilter;
							combiner0 = _currFilter0;
    					}
    				}

                    if (seqpred != null) {
	                    // An IQueryable gets the expression. Otherwise the combined delegate is
	                    // used if one was built, else combiner0.
	                    if (query is IQueryable<User>)
		                    query = query.AsQueryable().Where(seqpred);
		                else query = query.Where(combiner != null ? combiner : combiner0);
		            }
    				
    				return query;
				
				}
			}

			public partial class QueryFromPassword : 
	    		UserRepoBase.QueryProvider
    		{
    			/// <summary>
    			/// Stores the key names used when picking extra order tokens.
    			/// </summary>
    			public QueryFromPassword(string[] keys) { _keys = keys; }
    			public override QueryGenerator CreateCopy()
    			{
    				return new UserRepoBase.QueryFromPassword(_keys) { p = p, _keys = _keys };
    			}
		    }
	}
}
