/*
 * Parses a date written as year, separator, month, separator and day, with optional begin and end
 * tokens, and turns the result into a LINQ expression or SQL text. It works as a state machine
 * held in State. MatchOps lists the candidate values for the current stage. ParseExpr consumes the
 * input and moves State forward through SetToken, storing the numbers in YVal, MVal and DVal.
 * After the day, parsing passes to a child TimeParser. Deserialize combines the date fields with
 * that child's time fields, and Output and ToSql emit either that constant or a reference to the
 * DataProperty member when the text named a member path instead of a date.
 */
using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.Data.MembershipPlus.Resources;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
namespace GarreLix.RDB.Data.MembershipPlus{
///
/// The parsing is deemed as 'matched' after a FSM reaches a 'final' state.
/// Non-final states,i.e. 'incomplete', are that the states in
/// 1. after year token but before month token
/// 2. after month but before day. or
/// 3. after day but before time.
/// 
/// According to itself, Date/Time parser --DateParser, has a child expression attached, and names as TimeParser.
/// Only after the FSM of the DateParser is in final state ( reaches day), can the attached child expression be begin.
public class DateParser : DataParserBase
{
    /// <summary>
    /// Kind that Deserialize converts the parsed value to; defaults to Local and is passed on to
    /// copies made by CreateNew.
    /// </summary>
    private DateTimeKind _parseAs = DateTimeKind.Local;

    public virtual DateTimeKind ParseAs {
        get { return _parseAs; }
        set { _parseAs = value; }
    }


 /// <summary>
 /// The numeric order matters: MatchOps and ParseExpr compare stages with &lt; and &gt;= to choose
 /// between edge-token, separator and value handling.
 /// </summary>
 public enum Stage
 {
	Begin = 0,
	Year = 1,
	YearSep = 2,
	Month = 3,
	MonthSep = 4,
	Day = 5,
	End = 6,
 }

   

   /// <summary>
   /// A non-null begin token starts the machine at Begin so that token is consumed first; a null
   /// one starts it directly at Year.
   /// </summary>
   public override string BeginToken {
        set
        {
            State = value != null ? DateParser.Stage.Begin : Stage.Year;
            base.BeginToken = value;
        }

        get
        {
            return base.BeginToken;
        }
    }
   public static string SepToken = "-";

   /// <summary>
   /// Lets the base class read and set the stage as an int; a set value is cast straight to Stage.
   /// </summary>
   public override int StateID
   {
        get { return (int)State; }
        set { State = (Stage)value; }
    }

   /// <summary>
   /// Used only when nothing has been typed at the Year stage, keeping years y with MinYear &lt;= y
   /// &lt; MaxYear, so 1950 is offered but 2020 is not.
   /// </summary>
   public static int MaxYear = 2020;
   public static int MinYear = 1950;

   public Stage State = Stage.Year;
	/// <summary>
	/// Set when the day is parsed. Deserialize reads the hour, minute, second and milliseconds from
	/// it, so it must exist before Deserialize is called.
	/// </summary>
	public TimeParser timeParser = null;

	public override int ExitState
    {
        get { return _exitState; }
        set { _exitState = value; }
    }
	private int _exitState = 0;
	
	private IExpressionNode _exitNode = null;

    public override IExpressionNode ExitNode
    {
        // Falls back to this parser when no exit node was assigned, so the getter does not return
        // null.
        get { return _exitNode == null ? this : _exitNode; }
        set { _exitNode = value; }
    }

    public override bool CanSubParse
    {
        get { return true; }
    }

    public override bool SpaceTrigger
    {
        get { return true; }
        set { }
    }

    /// <summary>
    /// -1 means not yet parsed; CurrVal reads or writes whichever of these matches the current
    /// State.
    /// </summary>
    public int YVal = -1, MVal = -1, DVal = -1;

    /// <summary>
    /// Built lazily on first use. It matches a dotted path ending in the DataProperty name, with an
    /// optional ".Value" after it; for example, "a.b.Date.Value" when DataProperty is "Date".
    /// </summary>
    private Regex reg_memb = null;
    /// <summary>
    /// Output and ToSql check whether this is Nullable&lt;&gt;, to add a ".Value" access or to emit
    /// NULL.
    /// </summary>
    public Type MemberType = typeof(DateTime);

	public DateParser(){  
    }

	public DateParser(DateTimeKind PersistTo) 
    {
        this._parseAs = PersistTo;
	}

    /// <summary>
    /// The copy keeps ParseAs, and LoadParameters copies the base settings, but parse progress such
    /// as State and the Y/M/D values starts fresh.
    /// </summary>
    public override IExpressionNode CreateNew()
    {
        DateParser parser = new DateParser(_parseAs);
        LoadParameters(parser);
        return parser;
    }

    /// <summary>
    /// Sorts the members, marks tk and every member after it as orphaned (all members when tk is
    /// null), clears the time child's members, then removes tk itself. With members a, b, c and tk
    /// = b, both b and c are orphaned.
    /// </summary>
    public override void RemoveMember(TextToken tk)
    {

        bool in_seg = tk == null;
        _members.Sort();
        foreach (TextToken tk_ in _members)
        {
            if (!in_seg && tk_ == tk) in_seg = true;
            if (in_seg) tk_.Orphaned = true;
        }
        if (timeParser != null)
            timeParser.RemoveMember(null);

        _members.Remove(tk);
    }


    /// <summary>
    /// Yields "0000" through "3000", each left-padded with zeros to four digits; for example, 7
    /// becomes "0007".
    /// </summary>
    private IEnumerable<string> GetYears()
    {
        for(int y=0;y<=3000;y++){
            string Y = y.ToString();
            int nLen = Y.Length;
            if (nLen < 4)
            {
                for (int l = 0; l < (4 - nLen); l++)
                    Y = "0" + Y;
            }
            yield return Y;
        }
    }

    private IEnumerable<string> GetMonths()
    {
        for (int m = 1; m <= 12; m++)
        {
            if (m < 10)
                yield return "0" + m.ToString();
            else
                yield return m.ToString();
        }
    }

    /// <summary>
    /// February gets 29 days under the Gregorian leap rule (2000 yes, 1900 no), otherwise 28.
    /// Before August, even months have 30 days; from August on, odd months have 30. So April gives
    /// 30, July 31, September 30 and October 31. YVal and MVal must already be parsed.
    /// </summary>
    private IEnumerable<string> GetDays()
    {
        int maxY;
        if (MVal == 2)
        {
            // month is February
            if (YVal % 4 == 0 && (YVal % 100 != 0 || YVal % 400 == 0))
                maxY = 29;
            else
                maxY = 28;
        }
        else if (MVal == 8)
            maxY =31;
        else if (MVal < 8)
            maxY = (MVal % 2 == 0? 30:31);
        else
            maxY = (MVal % 2 == 1? 30:31);


        for (int m = 1; m <= maxY; m++)
        {
            if (m < 10)
                yield return "0" + m.ToString();
            else
                yield return m.ToString();
        }
    }
 

    /// <summary>
    /// Candidates for the current value stage, or null for Begin, the separators and End.
    /// </summary>
    private IEnumerable<string> CurrOptions
    {
        get
        {
             switch (State)
             {
                 case Stage.Year:   return GetYears();
                 case Stage.Month: return GetMonths();
                 case Stage.Day: return GetDays();
                 default: return null;
             }
        }
    }

    private int CurrVal
    {
        get
        {
             switch (State)
             {
                 case Stage.Year: return YVal; 
                 case Stage.Month: return MVal;
                 case Stage.Day: return DVal;
                 default: return -1;
             }
        }
        set
        {
                switch (State)
                {
                    case Stage.Year: YVal = value; break;
                    case Stage.Month:  MVal = value; break;
                    case Stage.Day: DVal = value; break;
                    default: break;
                }
        }
    }

    /// <summary>
    /// Rewinds to Begin or Year depending on the begin token, and drops the time child so a new one
    /// is made at the next day.
    /// </summary>
    public override void ResetState()
    {
        base.ResetState();
        State =  (BeginToken != null? Stage.Begin:Stage.Year);
        StateID = (int)State;
        timeParser = null;
    }



  /// <summary>
  /// Offers completions for the current stage. Edge and separator stages go to base helpers. At a
  /// value stage, a candidate must equal the token once input has ended, or start with the typed
  /// text while input is still open.
  /// </summary>
  public override bool MatchOps(int pos, string TokenStr, out List<TextToken> Hits, out string Hints)
    {
        IEnumerable<string> res;
        bool bRet;
        if ((int)State < (int)Stage.Year || State >= Stage.End)
        {
            bRet = MatchEdge(State == Stage.Begin, pos, TokenStr, out Hits, out Hints);
        }
        else if (State == Stage.YearSep || State == Stage.MonthSep)
        {
            bRet = MatchWord(SepToken, pos, TokenStr, out Hits, out Hints);
        }
        else
        {
            Error = ""; Hints = "";  Hits = null;
            if (reg_memb == null)
                reg_memb = new Regex(@"\b(?<n>\w+(?:\.\w+)*)\." + DataProperty + @"(?<v>\.Value)?\b", RegexOptions.Compiled);
            int currYear = DateTime.Now.Year;
            string StrToken;
            bool ended = LexicContext.IsInputEnded(TokenStr, out StrToken);

            // With current year Y, the order is Y+1, Y+2 … 3000, then Y, Y-1 … 0000: later years
            // first, then the current year, then earlier ones, each group nearest-first.
            if (State == Stage.Year)
                res = CurrOptions.OrderByDescending(s => Math.Sign(int.Parse(s) - currYear)).ThenBy(s => Math.Abs(int.Parse(s) - currYear)).ThenByDescending(s => int.Parse(s))
                    .Where(s => (ended && s == StrToken || (!ended && s.StartsWith(TokenStr))));
            // the more close to current year, the more forward placed
            else
                res = CurrOptions.Where(s => (ended && s == StrToken || (!ended && s.StartsWith(TokenStr))));
            // With no date candidate, open input stops the match at once. Ended input is accepted
            // only if it reads as a member path, which becomes a Value token bound to ExitNode
            // rather than to this parser.
            if (res.Count() == 0)
            {
                if (!ended)
                {
                    Hits = null;
                    MatchState = ExprMatchState.NotMatchStop;
                    return false;
                }

                Match m = reg_memb.Match(StrToken);
                if (!m.Success)
                {
                    Hits = null;
                    MatchState = ExprMatchState.NotMatchStop;
                    return false;
                }
                  Hits = new List<TextToken>();
                  TextToken tk0 = LexicContext.SeedToken.CreateNew();
                  tk0.Token_ = m.Value;
                  tk0.Pos = pos;
                  tk0.TokenType = TextToken.Kind.Value;
                  tk0.ExprNode = ExitNode;
                  Hits.Add(tk0);
                  MatchState = ExprMatchState.Matched;
                  bRet =  true;
            }
            else
            {
                Hits = new List<TextToken>();
                foreach (string s in res)
                  {
                      TextToken tk0 = LexicContext.SeedToken.CreateNew();
                      tk0.Token_ = s;
                      tk0.Pos = pos;
                      tk0.TokenType = TextToken.Kind.Value;
                      tk0.ExprNode = this;

                      // A blank year prompt would list all 3001 years, so it is narrowed to the
                      // MinYear/MaxYear window.
                      if (State == Stage.Year && TokenStr.Trim() == "")
                      {
                          int y = int.Parse(s);
                          if (y >= MinYear && y < MaxYear)
                            Hits.Add(tk0);
                      }
                      else
                          Hits.Add(tk0);
                  }

                  // Several candidates, or a single one while deleting, leave the match Incomplete
                  // so the user keeps choosing.
                  if (Hits.Count > 1 || (Hits.Count == 1 && TextToken.EditMode == TextToken.EditModeType.Deleting))
                      MatchState = ExprMatchState.Incomplete;
                  else
                      MatchState = ExprMatchState.Matched;

                  bRet = true;
            }
        }
        return bRet;
    }


    /// <summary>
    /// Consumes input for the current stage. Each branch ends by calling SetToken with the next
    /// stage, except the day, which hands over to the time child.
    /// </summary>
    public override bool ParseExpr(int pos, string InStr, TextToken NextToken, out int offset, out List<TextToken> Tokens, out int failPos)
    {
        bool bRet;
        if ((int)State < (int)Stage.Year || State >= Stage.End)
        {
            // Consuming the begin token moves to Year, and consuming the end token hands control
            // to ExitNode at ExitState.
            bRet = ParseEdge(State == Stage.Begin,pos, InStr, NextToken, out offset, out Tokens, out failPos,
            (tk, ntk) =>
            {
                if (State == Stage.Begin)
                    SetToken(tk, this, (int)Stage.Year, ntk);
                else
                    ExitNode.SetToken(tk, this, ExitState, ntk);
            }
            );
        }
        else if (State == Stage.YearSep || State == Stage.MonthSep)
        {
            // A separator moves YearSep to Month and MonthSep to Day.
            bRet = ParseWord(SepToken, pos, InStr, NextToken, out offset, out Tokens, out failPos,
            (tk, ntk) =>
            {
                tk.LeftSkip=false;
                SetToken(tk, this, State == Stage.YearSep ? (int)Stage.Month : (int)Stage.Day, ntk);
            }
            );
        }
        else
        {
            Error = "";
            offset = 0;
            failPos = -1;
            Tokens = null;

            // Candidates are keyed by length, and Last() takes the largest key, so the longest
            // candidate found at pos is used.
            SortedDictionary<int, string> hits = new SortedDictionary<int, string>();
            foreach (string s in CurrOptions)
            {
                if (LexicContext.StartAt(s, pos, InStr))
                {
                    hits.Add(s.Length, s);
                }
            }

            if (hits.Count > 0)
            {
                KeyValuePair<int, string> kvp = hits.Last();

                Tokens = new List<TextToken>();
                TextToken tk = LexicContext.SeedToken.CreateNew();
                tk.Pos = pos;
                tk.Token_ = kvp.Value;
                tk.TokenType = TextToken.Kind.Value;
                // The removal callback clears the field selected by the State current when the
                // callback runs, then unlinks the token and calls Resetter if one is set.
                tk.Attach(delegate(TextToken t)
                {
                    CurrVal = -1;
                    Entries.Remove(t);
                    RemoveMember(t);

                    if (Resetter != null)
                        Resetter(t);
                }
                );
                Tokens.Add(tk);
                offset += kvp.Key;
                LexicContext.SkipSpace(pos, InStr, Tokens, ref offset);
                 // Stored before the switch, so the value is in place when the next stage or the
                 // time child starts.
                 CurrVal = int.Parse(kvp.Value);
                switch (State)
                {
                    case Stage.Year: 
                        SetToken(tk, this,(int) Stage.YearSep, NextToken); 
                        // Without a begin token, the year is the first thing the expression sees,
                        // so the enter callback fires here with false, meaning a literal.
                        if (BeginToken == null && ExprEnterCallback != null) ExprEnterCallback(tk.Token_, false, Tokens);
                         break;
                    case Stage.Month:  
                        tk.LeftSkip=false;
                         SetToken(tk, this,(int) Stage.MonthSep, NextToken); 
                    break;
                    case Stage.Day:  
                        tk.LeftSkip = false;
                        // The time child shares BlockMode and EndToken and starts at its state 1.
                        // This parser's own State stays at Day.
                        timeParser = new TimeParser();
                        timeParser.Parent_ = this;
                        timeParser.BlockMode = this.BlockMode;
                        timeParser.EndToken = this.EndToken;
                        timeParser.SetToken(tk, this, 1, NextToken);

                        break;
                    default:
                        break;
                }
                MatchState = ExprMatchState.SuccessMatch;
                 bRet = true;
            }
            // not match case first. take parsing data source address as alternative.
            else
            {
                // No date candidate matched, so the next token is tried as a member path (such as
                // a.b.DataProperty) instead.
                if (reg_memb == null)
                    reg_memb = new Regex(@"\b(?<n>\w+(?:\.\w+)*)\." + DataProperty + @"(?<v>\.Value)?\b", RegexOptions.Compiled);
                string nexttk = LexicContext.GetNextToken(pos, InStr, ref offset);
                Match m = reg_memb.Match(nexttk);
                // If it does not qualify as a member path, the result is Incomplete when some
                // candidate still starts with the text, and NotMatchStop otherwise. Both cases
                // report failure at pos.
                if (offset <= (nexttk.Length - pos) || !m.Success)
                {
                    IEnumerable<string> res = CurrOptions.Where(s => s.StartsWith(nexttk));
                    if (res.Count() == 0)
                        MatchState = ExprMatchState.NotMatchStop;
                    else
                        MatchState = ExprMatchState.Incomplete;
                    failPos = pos;
                    bRet = false;
                }
                else
                {
                    Tokens = new List<TextToken>();
                    TextToken tk0 = LexicContext.SeedToken.CreateNew();
                    tk0.Pos = pos;
                    tk0.Token_ = nexttk.TrimEnd(new char[] { });
                    tk0.TokenType = TextToken.Kind.Value;
                    tk0.Attach(delegate(TextToken t)
                    {
                        ValueExpr = null;
                        Entries.Remove(t);
                        RemoveMember(t);
                    }
                    );
                    // A non-null ValueExpr is how Output and ToSql know to emit a member reference
                    // instead of a date constant.
                    ValueExpr = tk0.Token_;
                    Tokens.Add(tk0);
                    LexicContext.SkipSpace(pos, InStr, Tokens, ref offset);
                    // Without an end token, the expression finishes here and passes control to
                    // ExitNode; otherwise it waits at End to consume that token.
                    if (EndToken == null) 
                        ExitNode.SetToken(tk0, this, ExitState, NextToken);
                    else
                        SetToken(tk0, this,(int) Stage.End, NextToken);
                    MatchState = ExprMatchState.SuccessMatch;
                    if (BeginToken == null && ExprEnterCallback != null) ExprEnterCallback(tk0.Token_, true, Tokens);
                    bRet = true;
                }
            }
        }
        return bRet;
    }
  
  /// <summary>
  /// Writes the value in invariant format with a kind suffix. Only Local gets the first suffix; Utc
  /// and Unspecified both get " Utc".
  /// </summary>
  public string Serialize(DateTime data)
{
  // Local time
  string d;
  if (data.Kind == DateTimeKind.Local)
  {
          d = data.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
          d += " Ltc";

  }// utc time 
  else
  { 
         d = data.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
         d += " Utc";
   }
    return d;
}

    /// <summary>
    /// Builds the value from Y/M/D and the time child, in the child's Local or Utc kind. An HVal of
    /// -1 gives midnight, and milliseconds are passed only when nonzero. The result is then
    /// converted to ParseAs. Unspecified is converted to local time and then relabelled, so a Utc
    /// parse of 12:00 ends up as a local clock time.
    /// </summary>
    public DateTime Deserialize()
    {
        DateTimeKind kind = timeParser.LocalTime ? DateTimeKind.Local : DateTimeKind.Utc;
        DateTime dt;
        if (timeParser.HVal == -1)
            dt = new DateTime(YVal, MVal, DVal,0,0,0,kind);
        else
        {
            if (timeParser.milliParser.MilliSeconds == 0)
                dt = new DateTime(YVal, MVal, DVal, timeParser.HVal, timeParser.MVal, timeParser.SVal, kind);
            else
                dt = new DateTime(YVal, MVal, DVal, timeParser.HVal, timeParser.MVal, timeParser.SVal, timeParser.milliParser.MilliSeconds, kind);
        }
        switch (ParseAs)
        {
            case DateTimeKind.Utc: 
                if (dt.Kind != DateTimeKind.Utc)
                    dt = DateTime.SpecifyKind(dt.ToUniversalTime(), DateTimeKind.Utc);
                return dt;
            case DateTimeKind.Local:
                if (dt.Kind != DateTimeKind.Local)
                    dt = DateTime.SpecifyKind(dt.ToLocalTime(), DateTimeKind.Local);
                return dt;
            default:
                dt = DateTime.SpecifyKind(dt.ToLocalTime(), DateTimeKind.Unspecified);
                return dt;
        }
    }

    /// <summary>
    /// A date constant is typed as MemberType. A member path becomes an access to p.DataProperty,
    /// followed by .Value when the member is Nullable&lt;&gt;.
    /// </summary>
    public override Expression Output(Expression d, Expression p, bool translatestr, out string expr)
    {
        if (ValueExpr == null)
        {
            DateTime dt = Deserialize();
            expr = (translatestr ? string.Format(StringResources.UTCTimeFmt, dt.ToShortDateString() + " " + dt.ToShortTimeString()) : "");
            return Expression.Constant(dt, MemberType);
        }
        else
        {
            expr = (translatestr ? ValueExpr : "");
            Expression expr2 = Expression.PropertyOrField(p, DataProperty);
            if (MemberType.IsGenericType && MemberType.GetGenericTypeDefinition() == typeof(System.Nullable<>))
                expr2 = Expression.PropertyOrField(expr2, "Value");
            return expr2;
        }
    }

    /// <summary>
    /// Appends either the parsed date as a quoted literal, or the entity's current DataProperty
    /// value read through reflection. A nullable member whose value is null sets ValueIsNull and
    /// appends NULL.
    /// </summary>
    public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr)
    {
        if (ValueExpr == null)
        {
            DateTime dt = Deserialize();
            expr = (translatestr ? string.Format(StringResources.UTCTimeFmt, dt.ToShortDateString() + " " + dt.ToShortTimeString()) : "");
            // The literal is written through DateTime.ToString with the invariant culture, so its
            // text is the same on every machine.
            sqlexpr.FilterExpr.Append("'" + dt.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + "'");
        }
        else
        {
            expr = (translatestr ? ValueExpr : "");
            // For a member path, the filter holds the value taken from this entity instance, not a
            // column reference.
            PropertyInfo info = EntityType.GetProperty(DataProperty);
            object data = info.GetValue(entity, null);
            if (MemberType.IsGenericType && MemberType.GetGenericTypeDefinition() == typeof(System.Nullable<>))
            {
                bool bHasVal = data != null;
                if (!bHasVal)
                    sqlexpr.ValueIsNull = true;
            }

            if(!sqlexpr.ValueIsNull)
                sqlexpr.FilterExpr.Append("'" + (data is DateTime ? ((DateTime)data).ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) : data) + "'"); 
            else
                sqlexpr.FilterExpr.Append("NULL");
        }
    }

}
}
