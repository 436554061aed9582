/*
 * Acts as a filter predicate on one boolean entity property inside an interactive expression
 * parser: it offers completions for partly typed operators and values, parses them from the input,
 * and then emits the parsed condition as a LINQ expression tree or as an SQL filter fragment.
 * Parsing moves State from the operator to the value and fills CompareOp plus either Value (a
 * literal) or ValueExpr (a member path). Output and ToSql read CompareOp, so a successful operator
 * parse must come before them. Null tests are offered only when the property is nullable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Operator choices are instance state, so adding the null operators for one predicate leaves
	/// the others unchanged.
	/// </summary>
	public class BoolPredicate : UnitPredicateBase
	{
		/// <summary>
		/// Holds the member path text matched in place of a true/false literal, such as
		/// "a.b.IsActive.Value"; it stays null when a literal was parsed, and Output and ToSql use
		/// that null to choose the literal branch.
		/// </summary>
		public string ValueExpr;

		/// <summary>
		/// Never set to anything but null; Output wraps it in a constant of MemberType to test a
		/// non-Nullable&lt;&gt; member against null.
		/// </summary>
		private object nullValue;

		/// <summary>
		/// Starts with the two equality operators; the nullable constructor appends the base
		/// class's null operators to this list.
		/// </summary>
		private List<OperatorBase> _ops = new List<OperatorBase>(new OperatorBase[2]
		{
			OperatorBase.GetInstance("=="),
			OperatorBase.GetInstance("!=")
		});

		/// <summary>
		/// Kept lowercase because MatchOps lowercases the typed text before matching a prefix
		/// against these.
		/// </summary>
		private string[] Values = new string[2]
		{
			"true",
			"false"
		};

		/// <summary>
		/// Built lazily by the value branch of ParseExpr and reused by Output to see whether the
		/// matched member path ended in ".Value".
		/// </summary>
		private Regex reg_memb = null;

		/// <summary>
		/// The property access used in comparisons, unwrapped to its .Value when the property is
		/// Nullable&lt;&gt;.
		/// </summary>
		private MemberExpression MembExpr = null;

		/// <summary>
		/// The raw property access before any unwrapping, used for HasValue checks and for
		/// comparisons against member paths that have no ".Value".
		/// </summary>
		private MemberExpression MembExpr0 = null;

		/// <summary>
		/// Only its Format string is used, to build the display text of a negated condition.
		/// </summary>
		private NotOp nop = new NotOp();

		private string _setPath;

		private string _setName;

		private string _propertyName;

		private string _displayLabel;

		private bool _nullableVal;

		private bool _value;

		public override List<OperatorBase> Operators
		{
			get
			{
				return _ops;
			}
			set
			{
				_ops = value;
			}
		}

		public override string SetPath_
		{
			get
			{
				return _setPath;
			}
			set
			{
				_setPath = value;
			}
		}

		public override string SetName_
		{
			get
			{
				return _setName;
			}
			set
			{
				_setName = value;
			}
		}

		public override string PropertyName_
		{
			get
			{
				return _propertyName;
			}
			set
			{
				_propertyName = value;
			}
		}

		public string DisplayLabel
		{
			get
			{
				return _displayLabel;
			}
			set
			{
				_displayLabel = value;
			}
		}

		public override bool NullableVal
		{
			get
			{
				return _nullableVal;
			}
			set
			{
				_nullableVal = value;
			}
		}

		public bool Value
		{
			get
			{
				return _value;
			}
			set
			{
				_value = value;
			}
		}

		public BoolPredicate()
		{
		}

		/// <summary>
		/// When canbenull is true the null operators are appended, so a nullable predicate accepts
		/// both equality and null tests.
		/// </summary>
		public BoolPredicate(string setpath, string setname, Type etype, Type mtype, string property, string name, bool canbenull, bool wrapped)
		{
			SetPath_ = setpath;
			SetName_ = setname;
			EntityType = etype;
			MemberType = mtype;
			PropertyName_ = property;
			DisplayLabel = name;
			NullableVal = canbenull;
			Wrapped = wrapped;
			if (NullableVal)
			{
				OperatorBase[] nullOps = base.NullOps;
				foreach (OperatorBase item in nullOps)
				{
					_ops.Add(item);
				}
				nullValue = null;
			}
		}

		/// <summary>
		/// Copies the configuration and EOF but not the parsed CompareOp, Value or ValueExpr, so
		/// the clone starts unparsed.
		/// </summary>
		public override UnitPredicateBase Clone()
		{
			return new BoolPredicate(SetPath_, SetName_, EntityType, MemberType, PropertyName_, DisplayLabel, NullableVal, Wrapped)
			{
				EOF = EOF
			};
		}

		/// <summary>
		/// Returns a bare instance that carries only EOF; its set, property and types must be
		/// filled in before Output or ToSql can run.
		/// </summary>
		public override IExpressionNode CreateNew()
		{
			return new BoolPredicate
			{
				EOF = EOF
			};
		}

		/// <summary>
		/// The cast unboxes, so a value that is not a boxed bool throws instead of being converted.
		/// </summary>
		public override void SetValue(object val)
		{
			Value = (bool)val;
		}

		/// <summary>
		/// Works out completion candidates for a partial token according to the current State and
		/// records the result in MatchState.
		/// </summary>
		public override bool MatchOps(int pos, string TokenStr, out List<TextToken> Hits, out string Hints)
		{
			Error = "";
			Hints = "";
			// While an empty token is being deleted, nothing is matched and success is reported
			// with no hits.
			if (TextToken.EditMode == TextToken.EditModeType.DeletingEmpty)
			{
				Hits = null;
				return true;
			}
			// In the parameter stage the parent does the matching; once exactly one hit comes
			// back, this predicate moves on to operator matching.
			if (State == TextToken.Kind.Param)
			{
				bool matched = Parent_.MatchOps(pos, TokenStr, out Hits, out Hints);
				if (matched && Hits.Count == 1)
				{
					State = TextToken.Kind.Op;
				}
				base.MatchState = ExprMatchState.Delegated;
				return matched;
			}
			if (State == TextToken.Kind.Op)
			{
				string Remaining;
				// When the typed text is listed in NoSepOpPrefix it stays unfinished, because it
				// may still grow into a longer operator.
				bool Finished = LexicContext.IsInputEnded(TokenStr, out Remaining);
				if (Finished)
				{
					if (Remaining == "")
					{
						Finished = !NoSepOpPrefix.Contains(TokenStr);
					}
					else
					{
						Finished = !NoSepOpPrefix.Contains(Remaining);
					}
				}
				string tokstr = Finished ? Remaining : TokenStr;
				IEnumerable<OperatorBase> hits = from s in _ops
					where s.IsAMatch(tokstr, Finished)
					select s;
				if (hits.Count() == 0)
				{
					Hits = null;
					base.MatchState = ExprMatchState.NotMatchStop;
					return false;
				}
				Hits = new List<TextToken>();
				{
					foreach (OperatorBase item in hits)
					{
						TextToken textToken = LexicContext.SeedToken.CreateNew();
						textToken.Token_ = item.OP;
						textToken.Alias = item.Alias;
						textToken.Pos = pos;
						textToken.TokenType = TextToken.Kind.Op;
						textToken.ExprNode = this;
						Hits.Add(textToken);
					}
					// Several hits, or a single hit while the user is deleting, leave the match
					// Incomplete so the choice stays open.
					if (Hits.Count > 1 || (Hits.Count == 1 && TextToken.EditMode == TextToken.EditModeType.Deleting))
					{
						base.MatchState = ExprMatchState.Incomplete;
					}
					else
					{
						base.MatchState = ExprMatchState.Matched;
					}
					return true;
				}
			}
			if (State == TextToken.Kind.Value)
			{
				Hits = new List<TextToken>();
				// For example "Tr" becomes "tr" and matches only "true", giving Matched, while an
				// empty token matches both literals and gives Incomplete.
				IEnumerable<string> hits = Values.Where((string s) => s.StartsWith(TokenStr.ToLower()));
				if (hits.Count() == 0)
				{
					base.MatchState = ExprMatchState.NotMatchStop;
					return false;
				}
				foreach (string item2 in hits)
				{
					TextToken textToken2 = LexicContext.SeedToken.CreateNew();
					textToken2.Token_ = item2;
					textToken2.Pos = pos;
					textToken2.TokenType = TextToken.Kind.Value;
					// Value tokens name the parent as their node, while operator tokens above name
					// this predicate.
					textToken2.ExprNode = Parent_;
					Hits.Add(textToken2);
				}
				if (Hits.Count == 1)
				{
					base.MatchState = ExprMatchState.Matched;
				}
				else
				{
					base.MatchState = ExprMatchState.Incomplete;
				}
				return true;
			}
			base.MatchState = ExprMatchState.NotMatchStop;
			Hits = null;
			return false;
		}

		/// <summary>
		/// Consumes the operator or the value at pos, adds the produced tokens and advances offset
		/// past them and any following spaces.
		/// </summary>
		public override bool ParseExpr(int pos, string InStr, TextToken NextToken, out int offset, out List<TextToken> Tokens, out int failPos)
		{
			Error = "";
			offset = 0;
			failPos = -1;
			Tokens = null;
			switch (State)
			{
			case TextToken.Kind.Param:
				throw new Exception("shouldn't call this branch.");
			case TextToken.Kind.Op:
			{
				// Keyed by operator length, so Last() picks the longest operator that starts at
				// pos and a shorter operator that is a prefix of it cannot win.
				SortedDictionary<int, OperatorBase> pick = new SortedDictionary<int, OperatorBase>();
				foreach (OperatorBase item in _ops)
				{
					if (LexicContext.StartAt(item.OP, pos, InStr))
					{
						pick.Add(item.OP.Length, item);
					}
				}
				if (pick.Count > 0)
				{
					KeyValuePair<int, OperatorBase> kv = pick.Last();
					Tokens = new List<TextToken>();
					TextToken tk = (TextToken)LexicContext.SeedToken.CreateNew();
					tk.Pos = pos;
					tk.Token_ = kv.Value.OP;
					tk.TokenType = TextToken.Kind.Op;
					TextToken textToken = tk;
					// Removing the token clears CompareOp and this entry, and calls Resetter only
					// when the predicate began in the operator stage.
					textToken.Attach(delegate(TextToken t)
					{
						CompareOp = null;
						base.Entries.Remove(t);
						RemoveMember(t);
						if (Resetter != null && InitState == TextToken.Kind.Op)
						{
							Resetter(t);
						}
					});
					Tokens.Add(tk);
					offset += kv.Key;
					LexicContext.SkipSpace(pos, InStr, Tokens, ref offset);
					CompareOp = kv.Value;
					// A comparison operator keeps this predicate as the token's owner so that a
					// value can follow; a null test completes the predicate and hands control to
					// the parent, or to the outer expression when the parent is a member-access
					// filter, using ExitState or 1.
					if (!CompareOp.OP.EndsWith("null"))
					{
						SetToken(tk, this, 6, NextToken);
					}
					else if (Parent_ is FilterExpr && ((FilterExpr)Parent_).MemberAccess)
					{
						(Parent_ as FilterExpr).OutterExpr.SetToken(tk, this, (ExitState != -1) ? ExitState : 1, NextToken);
					}
					else
					{
						Parent_.SetToken(tk, this, (ExitState != -1) ? ExitState : 1, NextToken);
					}
					base.MatchState = ExprMatchState.SuccessMatch;
					return true;
				}
				// No operator starts here: the next token decides between Incomplete, when it is a
				// prefix of some operator, and NotMatchStop. Both return false with failPos at
				// pos.
				string nexttk = LexicContext.GetNextToken(pos, InStr, ref offset);
				IEnumerable<OperatorBase> possibilities = from s in _ops
					where s.OP.StartsWith(nexttk)
					select s;
				if (possibilities.Count() == 0)
				{
					base.MatchState = ExprMatchState.NotMatchStop;
				}
				else
				{
					base.MatchState = ExprMatchState.Incomplete;
				}
				failPos = pos;
				return false;
			}
			case TextToken.Kind.Value:
			{
				Tokens = new List<TextToken>();
				IEnumerable<string> pick;
				// When no literal starts at pos, the value may instead be a member path that ends
				// in this property's name.
				pick = Values.Where((string s) => LexicContext.StartAt(s, pos, InStr));
				if (pick.Count() == 0)
				{
					if (reg_memb == null)
					{
						// For PropertyName_ "IsActive", the text "a.b.IsActive.Value" matches with
						// n = "a.b" and v = ".Value".
						reg_memb = new Regex("\\b(?<n>\\w+(?:\\.\\w+)*)\\." + PropertyName_ + "(?<v>\\.Value)?\\b", RegexOptions.Compiled);
					}
					string next = LexicContext.GetNextToken(pos, InStr, ref offset);
					Match m = reg_memb.Match(next);
					if (offset <= next.Length - pos || !m.Success)
					{
						base.MatchState = ExprMatchState.NotMatchStop;
						failPos = pos;
						return false;
					}
					TextToken textToken2 = LexicContext.SeedToken.CreateNew();
					textToken2.Token_ = next;
					textToken2.Pos = pos;
					textToken2.TokenType = TextToken.Kind.Value;
					TextToken textToken3 = textToken2;
					// Removing the member token clears ValueExpr and returns the predicate to the
					// operator stage.
					textToken3.Attach(delegate(TextToken t)
					{
						ValueExpr = null;
						State = TextToken.Kind.Op;
						Parent_.Entries.Remove(t);
						RemoveMember(t);
						if (Resetter != null && InitState == TextToken.Kind.Value)
						{
							Resetter(t);
						}
					});
					Tokens.Add(textToken2);
					ValueExpr = next;
					LexicContext.SkipSpace(pos, InStr, Tokens, BlockMode, ref offset);
					if (Parent_ is FilterExpr && ((FilterExpr)Parent_).MemberAccess)
					{
						(Parent_ as FilterExpr).OutterExpr.SetToken(textToken2, this, (ExitState != -1) ? ExitState : 1, NextToken);
					}
					else
					{
						Parent_.SetToken(textToken2, this, (ExitState != -1) ? ExitState : 1, NextToken);
					}
					base.MatchState = ExprMatchState.SuccessMatch;
					// The enter callback fires only when the predicate began in the current stage,
					// while the set callback always fires; the flag passed is true for a member
					// path and false for a literal.
					if (InitState == base.State && ExprEnterCallback != null)
					{
						ExprEnterCallback(ValueExpr, true, Tokens);
					}
					if (ExprSetCallback != null)
					{
						ExprSetCallback(ValueExpr, true, Tokens);
					}
					return true;
				}
				if (pick.Count() == 1)
				{
					TextToken textToken4 = LexicContext.SeedToken.CreateNew();
					textToken4.Token_ = pick.First();
					textToken4.Pos = pos;
					textToken4.TokenType = TextToken.Kind.Value;
					TextToken textToken5 = textToken4;
					textToken5.Attach(delegate(TextToken t)
					{
						// Removing a literal token sets Value back to true and returns to the
						// operator stage.
						Value = true;
						State = TextToken.Kind.Op;
						Parent_.Entries.Remove(t);
						RemoveMember(t);
						if (Resetter != null && InitState == TextToken.Kind.Value)
						{
							Resetter(t);
						}
					});
					Tokens.Add(textToken4);
					// bool.Parse accepts the lowercase literals matched from Values.
					Value = bool.Parse(textToken4.Token_);
					offset += textToken4.Token_.Length;
					LexicContext.SkipSpace(pos, InStr, Tokens, BlockMode, ref offset);
					if (Parent_ is FilterExpr && ((FilterExpr)Parent_).MemberAccess)
					{
						(Parent_ as FilterExpr).OutterExpr.SetToken(textToken4, this, (ExitState != -1) ? ExitState : 1, NextToken);
					}
					else
					{
						Parent_.SetToken(textToken4, this, (ExitState != -1) ? ExitState : 1, NextToken);
					}
					base.MatchState = ExprMatchState.SuccessMatch;
					if (InitState == base.State && ExprEnterCallback != null)
					{
						ExprEnterCallback(Value, false, Tokens);
					}
					if (ExprSetCallback != null)
					{
						ExprSetCallback(Value, false, Tokens);
					}
					return true;
				}
				base.MatchState = ExprMatchState.Incomplete;
				failPos = pos;
				return false;
			}
			default:
				base.MatchState = ExprMatchState.NotMatchStop;
				return false;
			}
		}

		public override Expression Output(Expression d, out string strexpr)
		{
			return Output(d, null, true, out strexpr);
		}

		public override Expression Output(Expression d, bool translatestr, out string strexpr)
		{
			return Output(d, null, translatestr, out strexpr);
		}

		public override Expression Output(Expression d, Expression p, out string strexpr)
		{
			return Output(d, p, true, out strexpr);
		}

		/// <summary>
		/// Builds a boolean expression over parameter d; p supplies the object whose same-named
		/// property is compared when the value is a member path.
		/// </summary>
		public override Expression Output(Expression d, Expression p, bool translatestr, out string strexpr)
		{
			PropertyInfo prop = EntityType.GetProperty(PropertyName_);
			MembExpr = Expression.MakeMemberAccess(d, prop);
			MembExpr0 = MembExpr;
			Expression chk = null;
			// For a Nullable<> property the comparison is guarded by a not-null check and uses the
			// unwrapped value, so a null row gives false instead of throwing.
			if (prop.PropertyType.IsGenericType && prop.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
			{
				chk = Expression.NotEqual(MembExpr, Expression.Constant(null));
				MembExpr = Expression.PropertyOrField(MembExpr, "Value");
			}
			if (!CompareOp.OP.EndsWith("null"))
			{
				// The literal case reduces to the member or its negation: == true and != false
				// give x.P, while != true and == false give !x.P.
				if (ValueExpr == null)
				{
					if (Value)
					{
						if (CompareOp.OP == "==")
						{
							strexpr = (translatestr ? LexicContext.TranslateResource(PropertyName_, null) : "");
							if (chk == null)
							{
								return MembExpr;
							}
							return Expression.AndAlso(chk, MembExpr);
						}
						strexpr = (translatestr ? string.Format(nop.Format, LexicContext.TranslateResource(PropertyName_, null)) : "");
						if (chk == null)
						{
							return Expression.Not(MembExpr);
						}
						return Expression.AndAlso(chk, Expression.Not(MembExpr));
					}
					if (CompareOp.OP == "==")
					{
						strexpr = (translatestr ? string.Format(nop.Format, LexicContext.TranslateResource(PropertyName_, null)) : "");
						if (chk == null)
						{
							return Expression.Not(MembExpr);
						}
						return Expression.AndAlso(chk, Expression.Not(MembExpr));
					}
					strexpr = LexicContext.TranslateResource(PropertyName_, null);
					if (chk == null)
					{
						return MembExpr;
					}
					return Expression.AndAlso(chk, MembExpr);
				}
				strexpr = (translatestr ? ValueExpr : "");
				// reg_memb is created only by the member-path parse, which is also the only place
				// that sets ValueExpr.
				Match m = reg_memb.Match(ValueExpr);
				Expression memberaccess = Expression.PropertyOrField(p, PropertyName_);
				Expression result;
				// When the path ended in ".Value", both sides are unwrapped values; otherwise the
				// raw property accesses are compared.
				if (m.Groups["v"] != null && m.Groups["v"].Captures.Count > 0)
				{
					memberaccess = Expression.PropertyOrField(memberaccess, "Value");
					result = ((!(CompareOp.OP == "==")) ? Expression.NotEqual(MembExpr, memberaccess) : Expression.Equal(MembExpr, memberaccess));
				}
				else
				{
					result = ((!(CompareOp.OP == "==")) ? Expression.NotEqual(MembExpr0, memberaccess) : Expression.Equal(MembExpr0, memberaccess));
				}
				if (chk != null)
				{
					result = Expression.AndAlso(chk, result);
				}
				return result;
			}
			Expression ex;
			// A Nullable<> member is tested through HasValue, negated for "is null"; any other
			// member type is compared with a typed null constant.
			if (MemberType.IsGenericType && MemberType.GetGenericTypeDefinition() == typeof(Nullable<>))
			{
				ex = Expression.PropertyOrField(MembExpr0, "HasValue");
				if (CompareOp.OP == "is null")
				{
					ex = Expression.Not(ex);
				}
			}
			else
			{
				ex = Expression.Constant(nullValue, MemberType);
				ex = ((!(CompareOp.OP == "is null")) ? Expression.NotEqual(MembExpr, ex) : Expression.Equal(MembExpr, ex));
			}
			if (CompareOp.OP.EndsWith("null"))
			{
				strexpr = (translatestr ? string.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_, null)) : "");
			}
			else
			{
				strexpr = (translatestr ? string.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_, null), Value) : "");
			}
			return ex;
		}

		/// <summary>
		/// Appends the SQL form of the condition to sqlexpr.FilterExpr and returns its display text
		/// in expr.
		/// </summary>
		public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr)
		{
			string left;
			if (sqlexpr.PathAppended)
			{
				left = sqlexpr.CurrentPath;
			}
			else
			{
				// The column is written as the mapped schema, then the quoted set name, then the
				// quoted DisplayLabel, unless sqlexpr already carries an appended path.
				left = rspecs.mapSchema(SetPath_) + rspecs._elq + SetName_ + rspecs._erq + ".";
			}
			left = left + rspecs._elq + DisplayLabel + rspecs._erq;
			if (CompareOp.OP.EndsWith("null"))
			{
				if (CompareOp.OP == "is null")
				{
					sqlexpr.FilterExpr.Append(left + " Is Null");
				}
				else
				{
					sqlexpr.FilterExpr.Append(left + " Is Not Null");
				}
				expr = (translatestr ? string.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_, null)) : "");
				return;
			}
			bool nonull = true;
			bool current_predicate_bool_val;
			// A literal uses Value directly; a member path instead reads this property from the
			// given entity object, so the SQL compares with that entity's current value.
			if (ValueExpr == null)
			{
				current_predicate_bool_val = Value;
				if (CompareOp.OP == "==")
				{
					expr = (translatestr ? LexicContext.TranslateResource(PropertyName_, null) : "");
				}
				else
				{
					expr = (translatestr ? string.Format(nop.Format, LexicContext.TranslateResource(PropertyName_, null)) : "");
				}
			}
			else
			{
				expr = (translatestr ? ValueExpr : "");
				PropertyInfo pinfo = EntityType.GetProperty(PropertyName_);
				if (MemberType.IsGenericType && MemberType.GetGenericTypeDefinition() == typeof(Nullable<>))
				{
					object nbval = pinfo.GetValue(entity, null);
					pinfo = MemberType.GetProperty("HasValue");
					// A nullable property without a value clears nonull, which turns the whole
					// predicate into a condition that never holds.
					nonull = nbval != null && (bool)pinfo.GetValue(nbval, null);
					if (nonull)
					{
						pinfo = MemberType.GetProperty("Value");
						current_predicate_bool_val = (bool)pinfo.GetValue(nbval, null);
					}
					else
					{
						current_predicate_bool_val = false;
					}
				}
				else
				{
					current_predicate_bool_val = (bool)pinfo.GetValue(entity, null);
				}
			}
			if (nonull)
			{
				if (CompareOp.OP == "==")
				{
					// rspecs.booleanValue renders the bool in the target database's literal form.
					sqlexpr.FilterExpr.Append(left + "=" + rspecs.booleanValue(current_predicate_bool_val));
				}
				else
				{
					sqlexpr.FilterExpr.Append(left + "!=" + rspecs.booleanValue(current_predicate_bool_val));
				}
			}
			else
			{
				// Keeps the filter syntactically valid while matching no rows.
				sqlexpr.FilterExpr.Append("1<>1");
			}
		}
	}
}
